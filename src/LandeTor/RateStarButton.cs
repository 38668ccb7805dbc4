using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace LandeTor
{
	/// <summary>
	/// One star of the rating popup. It reports its index like any rect button and shows whether
	/// it is part of the chosen rating.
	/// </summary>
	public class RateStarButton : KamiRectButton
	{
		[SerializeField] private Image _starImage;
		[SerializeField] private Color _selectedColor = new Color(1f, 0.82f, 0.3f, 1f);
		[SerializeField] private Color _unselectedColor = new Color(1f, 1f, 1f, 0.35f);

		public bool Selected { get; private set; }

		protected override void Awake()
		{
			base.Awake();

			if (_starImage == null)
			{
				_starImage = GetComponentInChildren<Image>();
			}

			ApplyColor();
		}

		public void SetColorSelected(bool selected)
		{
			bool changed = selected != Selected;
			Selected = selected;
			ApplyColor();

			// A star that just lit up gets a small punch so the choice reads clearly.
			if (changed && selected)
			{
				transform.DOKill(true);
				transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0f), 0.25f, 1, 0.5f);
			}
		}

		private void ApplyColor()
		{
			if (_starImage != null)
			{
				_starImage.color = Selected ? _selectedColor : _unselectedColor;
			}
		}
	}
}
