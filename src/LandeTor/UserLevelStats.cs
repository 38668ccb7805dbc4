using UnityEngine;
using TMPro;
using DG.Tweening;

namespace LandeTor
{
	/// <summary>
	/// Progress panel of the explore button: online puzzles solved towards the next explore rank,
	/// favourites received while signed in, and a rank sticker that flies in when a new explore
	/// rank has been earned. While a competition button shares the page the panel steps aside.
	/// </summary>
	public class UserLevelStats : GenericProgressStats
	{
		private const float COMPETITION_OFFSET = -160f;

		[SerializeField] private TextMeshProUGUI _favouritesText;
		[SerializeField] private GameObject _loggedInItems;
		[SerializeField] private Transform _content;

		private float _contentY;
		private bool _contentYRead;

		protected override void Start()
		{
			_rankPage = RankPage.Explore;
			base.Start();
		}

		public override void SetValues()
		{
			_rankPage = RankPage.Explore;
			base.SetValues();

			bool loggedIn = SingletonPrefab<OnlineManager>.Instance.CurrentlyLoggedIn;
			if (_loggedInItems != null)
			{
				_loggedInItems.SetActive(loggedIn);
			}
			if (_favouritesText != null)
			{
				_favouritesText.text = loggedIn ? NumberFormat.Format(AbstractSingleton<SaveLoadManager>.Instance.GetLastFavouritesCount()) : string.Empty;
			}
		}

		/// <summary>
		/// The explore page is in view, or the login changed: the values are read again, and a
		/// newly earned explore rank is presented.
		/// </summary>
		public override void Refresh()
		{
			SetValues();

			RankEntry? rank;
			if (AbstractSingleton<SaveLoadManager>.Instance.CheckForExploreRanks(out rank) && rank.HasValue)
			{
				new RankAnywhere().Appear(rank.Value, RankPage.Explore);
				SetValues();
			}
		}

		public void ToggleCompetitionOn()
		{
			MoveContent(COMPETITION_OFFSET);
		}

		public void ToggleCompetitionOff()
		{
			MoveContent(0f);
		}

		private void MoveContent(float offset)
		{
			Transform content = _content != null ? _content : transform;
			if (!_contentYRead)
			{
				_contentY = content.localPosition.y;
				_contentYRead = true;
			}

			content.DOKill();
			content.DOLocalMoveY(_contentY + offset, 0.2f).SetEase(Ease.OutCubic);
		}
	}
}
