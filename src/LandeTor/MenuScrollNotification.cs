using UnityEngine;
using DG.Tweening;

namespace LandeTor
{
	/// <summary>
	/// The dot on a main menu page marker that says something new waits on that page: a daily
	/// puzzle that came out since the daily page was last seen, or the endless mode once the story
	/// is nearly done and endless has not been played. Reaching the page hides it.
	/// </summary>
	public class MenuScrollNotification : MonoBehaviour
	{
		private const int NEW_MODE_STORY_LEVELS = 78;

		private int _page = -1;

		public int Page { get { return _page; } }
		public bool Showing { get; private set; }

		public void Init(int page)
		{
			_page = page;
			SetShowing(ShouldShow(page));
		}

		public void Hide()
		{
			SetShowing(false);
		}

		/// <summary>
		/// True when the current daily day is later than the one last seen on the daily page.
		/// </summary>
		public static bool NewDailyAvailable()
		{
			OnlineManager online = SingletonPrefab<OnlineManager>.Instance;
			if (online == null)
			{
				return false;
			}

			int day = online.CurrentDailyDay;
			return day > 0 && day > AbstractSingleton<SaveLoadManager>.Instance.GetLastDailyCount();
		}

		public static bool ShouldShow(int page)
		{
			if (page == (int)MenuState.DailyChallenge)
			{
				return NewDailyAvailable();
			}

			if (page == (int)MenuState.Endless)
			{
				SaveLoadManager save = AbstractSingleton<SaveLoadManager>.Instance;
				return save.GetLevelsComplete(LevelType.Story) > NEW_MODE_STORY_LEVELS && save.EndlessSaveData().GetHighestStreak() <= 0;
			}

			return false;
		}

		private void SetShowing(bool showing)
		{
			Showing = showing;
			gameObject.SetActive(showing);

			if (showing)
			{
				transform.DOKill();
				transform.localScale = Vector3.zero;
				transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack);
			}
		}
	}
}
