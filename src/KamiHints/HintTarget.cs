using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace KamiHints
{
	/// <summary>
	/// A round hint marker: its ring fills in from one side, and the start marker shows the hint's
	/// number.
	/// </summary>
	[RequireComponent(typeof(RectTransform), typeof(CanvasGroup))]
	public class HintTarget : MonoBehaviour
	{
		public enum FillOrigin
		{
			Top,
			Bottom,
			Left,
			Right
		}

		/// <summary>
		/// Seconds the marker takes to appear.
		/// </summary>
		public const float APPEAR_SPEED = 0.4f;

		[SerializeField] private Image _fill;
		[SerializeField] private TextMeshProUGUI _number;

		private CanvasGroup _canvasGroup;

		public int Number { get; private set; }

		private void Awake()
		{
			_canvasGroup = GetComponent<CanvasGroup>();
			if (_fill == null)
			{
				GameObject fillObject = new GameObject("Fill");
				fillObject.transform.SetParent(transform, false);
				_fill = fillObject.AddComponent<Image>();
			}
			if (_number == null)
			{
				GameObject numberObject = new GameObject("Number");
				numberObject.transform.SetParent(transform, false);
				_number = numberObject.AddComponent<TextMeshProUGUI>();
			}
		}

		/// <summary>
		/// Appears with its number showing.
		/// </summary>
		public void Show(int number, FillOrigin origin)
		{
			Appear(number, origin, true);
		}

		/// <summary>
		/// Appears as a plain ring, for the end of a hint's line.
		/// </summary>
		public void ShowWithoutNumber(int number, FillOrigin origin)
		{
			Appear(number, origin, false);
		}

		private void Appear(int number, FillOrigin origin, bool showNumber)
		{
			Number = number;
			_number.text = number.ToString();
			_number.gameObject.SetActive(showNumber);

			_fill.type = Image.Type.Filled;
			switch (origin)
			{
				case FillOrigin.Top:
					_fill.fillMethod = Image.FillMethod.Vertical;
					_fill.fillOrigin = (int)Image.OriginVertical.Top;
					break;
				case FillOrigin.Bottom:
					_fill.fillMethod = Image.FillMethod.Vertical;
					_fill.fillOrigin = (int)Image.OriginVertical.Bottom;
					break;
				case FillOrigin.Left:
					_fill.fillMethod = Image.FillMethod.Horizontal;
					_fill.fillOrigin = (int)Image.OriginHorizontal.Left;
					break;
				default:
					_fill.fillMethod = Image.FillMethod.Horizontal;
					_fill.fillOrigin = (int)Image.OriginHorizontal.Right;
					break;
			}

			_fill.DOKill();
			_canvasGroup.DOKill();
			_fill.fillAmount = 0f;
			_canvasGroup.alpha = 0f;
			_canvasGroup.DOFade(1f, APPEAR_SPEED * 0.5f);
			_fill.DOFillAmount(1f, APPEAR_SPEED).SetEase(Ease.OutQuad);
		}

		private void OnDestroy()
		{
			if (_fill != null)
			{
				_fill.DOKill();
			}
			if (_canvasGroup != null)
			{
				_canvasGroup.DOKill();
			}
		}
	}
}
