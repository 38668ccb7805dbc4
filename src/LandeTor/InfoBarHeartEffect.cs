using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace LandeTor
{
	/// <summary>
	/// The favourite heart of a level's info bar. A press asks for the opposite of the shown state;
	/// the heart itself changes only when UpdateFavourite is called, and becoming a favourite plays
	/// a small burst.
	/// </summary>
	public class InfoBarHeartEffect : KamiRectButton
	{
		public delegate void FavouriteEvent(bool favourited);
		public event FavouriteEvent EventFavouriteToggled;

		[SerializeField] private Image _fullHeart;
		[SerializeField] private Image _emptyHeart;
		[SerializeField] private Transform _burst;

		public bool Favourited { get; private set; }

		public void Init(Camera camera)
		{
			Init(0, camera);
		}

		protected virtual void OnEnable()
		{
			OnClick += HandleClick;
		}

		protected override void OnDisable()
		{
			OnClick -= HandleClick;
			base.OnDisable();
		}

		public void UpdateFavourite(bool favourited)
		{
			bool becameFavourite = favourited && !Favourited;
			Favourited = favourited;

			if (_fullHeart != null)
			{
				_fullHeart.enabled = favourited;
			}
			if (_emptyHeart != null)
			{
				_emptyHeart.enabled = !favourited;
			}

			if (becameFavourite)
			{
				PlayBurst();
			}
		}

		private void PlayBurst()
		{
			Transform heart = _fullHeart != null ? _fullHeart.transform : transform;
			heart.DOKill(true);
			heart.DOPunchScale(new Vector3(0.4f, 0.4f, 0f), 0.35f, 1, 0.5f);

			if (_burst != null)
			{
				_burst.DOKill();
				_burst.localScale = Vector3.zero;
				_burst.DOScale(1f, 0.3f).SetEase(Ease.OutBack);
			}
		}

		private void HandleClick(int index)
		{
			if (EventFavouriteToggled != null)
			{
				EventFavouriteToggled(!Favourited);
			}
		}
	}
}
