using UnityEngine;
using TMPro;

namespace LandeTor
{
	/// <summary>
	/// Progress panel of the daily challenge button: daily puzzles perfected towards the next
	/// daily rank, and a "new" mark while a day's puzzle has come out since the page was last
	/// looked at.
	/// </summary>
	public class DailyChallengeStats : GenericProgressStats
	{
		[SerializeField] private GameObject _newMarker;
		[SerializeField] private TextMeshProUGUI _dayText;

		protected override void Start()
		{
			_rankPage = RankPage.Daily;
			base.Start();
		}

		public override void SetValues()
		{
			_rankPage = RankPage.Daily;
			base.SetValues();

			int day = CurrentDay();
			if (_dayText != null)
			{
				_dayText.text = day > 0 ? NumberFormat.Format(day) : string.Empty;
			}
			if (_newMarker != null)
			{
				_newMarker.SetActive(MenuScrollNotification.NewDailyAvailable());
			}
		}

		/// <summary>
		/// The daily page is in view: the values are read again and the current day counts as seen.
		/// </summary>
		public override void Refresh()
		{
			int day = CurrentDay();
			if (day > 0)
			{
				AbstractSingleton<SaveLoadManager>.Instance.SetLastDailyCount(day);
			}

			SetValues();
		}

		private static int CurrentDay()
		{
			OnlineManager online = SingletonPrefab<OnlineManager>.Instance;
			return online != null ? online.CurrentDailyDay : 0;
		}
	}
}
