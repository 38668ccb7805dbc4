using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

namespace LandeTor
{
	/// <summary>
	/// A plain progress bar, such as the preloader's: a fill from 0 to 1 that moves to each new
	/// value, with an optional percentage label.
	/// </summary>
	public class AnyProgressStats : MonoBehaviour
	{
		[SerializeField] private Image _fill;
		[SerializeField] private TextMeshProUGUI _percentText;

		private Tween _tween;
		private float _value;

		public float Value { get { return _value; } }

		/// <summary>
		/// Moves the bar to value (0 to 1), over duration seconds when animated.
		/// </summary>
		public void SetValues(float value, bool animate, float duration)
		{
			value = Mathf.Clamp01(value);

			if (_tween != null)
			{
				_tween.Kill();
				_tween = null;
			}

			if (!animate || duration <= 0f)
			{
				Apply(value);
				return;
			}

			_tween = DOTween.To(() => _value, Apply, value, duration).SetEase(Ease.OutCubic);
		}

		private void Apply(float value)
		{
			_value = value;

			if (_fill != null)
			{
				_fill.fillAmount = value;
			}
			if (_percentText != null)
			{
				_percentText.text = Mathf.RoundToInt(value * 100f) + "%";
			}
		}

		private void OnDestroy()
		{
			if (_tween != null)
			{
				_tween.Kill();
			}
		}
	}
}
