using System.Collections;
using TMPro;
using UnityEngine;

namespace LandeTor
{
	/// <summary>
	/// The puzzles of the competition the player has joined by code, newest first, under the
	/// competition's title. Pages load blank while the screen slides in and fill once it is in.
	/// </summary>
	public class CompetitionLevelsScreen : AbstractLevelSelectScreen
	{
		[SerializeField] private TextMeshProUGUI _titleText;
		[SerializeField] private TextMeshProUGUI _subtitleText;

		private LevelListID _levelListID;

		protected override void Awake()
		{
			base.Awake();

			_titleText.text = CodeManager.Instance.GetCompetitionTitleName();
			_subtitleText.text = CodeManager.Instance.GetCompetitionSubtitle();
		}

		public override LevelListID GetLevelListID()
		{
			if (_levelListID == null)
			{
				SObject listData = new SObject();
				listData.AddString("competition", CodeManager.Instance.GetCompetitonFilter());
				_levelListID = new LevelListID(LevelType.OnlineLatest, listData);
			}
			return _levelListID;
		}

		protected override LevelType GetLevelType()
		{
			return LevelType.OnlineLatest;
		}

		protected override void AddPagesLayoutComponent(GameObject levelLayout)
		{
			_pagesLayouts = new IPagesLayout[] { levelLayout.AddComponent<EditablePagesLayout>() };
		}

		protected override IEnumerator LoadContent()
		{
			LoadPages(true, true);

			yield return new WaitForEndOfFrame();

			OnScreenContentLoaded();
		}

		public override void OnTransitionComplete()
		{
			base.OnTransitionComplete();

			Screenshot.UpdateOnlineScreenshotList();
			PopulateBlankPages();
		}

		protected override void DoGoBack()
		{
			// The main menu opens on the explore page, where the competition button is.
			SObject data = new SObject();
			data.AddInt("startPage", 4);
			AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(MainMenuHorizontalScreen), TransitionType.SlideFromTop, data);
		}
	}
}
