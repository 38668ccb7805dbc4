/*
 * Shows the story completion percentage and the perfect counts for story, daily challenge and user
 * levels, read from save data whenever InitialiseValues runs.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using KamiYield;

namespace LandeTor
{
	//-------------------------------------------------------------------------
	public class StatsMenu : HomepageMenu
	{
		//-------------------------------------------------------------------------
		[SerializeField] private TextMeshProUGUI _storyPercentage;
		[SerializeField] private TextMeshProUGUI _storyPerfects;
		[SerializeField] private TextMeshProUGUI _dailyChallengePerfects;
		[SerializeField] private TextMeshProUGUI _userLevelsPerfects;
		
		//-------------------------------------------------------------------------
		public override void InitialiseValues()
		{
			GetSaveStates();
			base.InitialiseValues();
		}

		//-------------------------------------------------------------------------
		public void ResetProgress()
		{

		}
		
		//-------------------------------------------------------------------------
		private void GetSaveStates()
		{
			int storyTotal = SaveLoadManager.Instance.GetLevelList(new LevelListID(LevelType.Story)).GetTotal();
			int storyPerfects = SaveLoadManager.Instance.GetStoryLevelsComplete();
			// The ratio is clamped to 0..1 and then floored. For example, 37 of 120 gives 0.3083,
			// then 30.83, shown as 30%. More completions than levels still show 100%.
			int percentage = Mathf.FloorToInt(Mathf.Clamp01((float)storyPerfects/(float)storyTotal)*100);

			_storyPercentage.text = percentage.ToString() + "%";
			_storyPerfects.text = storyPerfects.ToString();
			// Daily challenge and online user counts come from GetLevelsComplete by level type,
			// unlike the story count.
			_dailyChallengePerfects.text = SaveLoadManager.Instance.GetLevelsComplete(LevelType.DailyChallenge).ToString();
			_userLevelsPerfects.text = SaveLoadManager.Instance.GetLevelsComplete(LevelType.OnlineUser).ToString();
		}
	}
}
