using UnityEngine;

namespace LandeTor
{
	/// <summary>
	/// Admin screen for the daily challenge queue: the scheduled daily puzzles, latest day first,
	/// on editable pages. Moving a puzzle swaps its day with its neighbour's, saved through the
	/// level list, which sends the new days once editing ends. Deleting marks the puzzle deleted
	/// online at once, so players no longer get it on its day; it keeps its day, and this list
	/// shows it again, marked deleted. Queued puzzles can be opened and played.
	/// </summary>
	public class AdminDailyChallengeScreen : AbstractLevelSelectScreen
	{
		[SerializeField] private UIButton _editButton;

		private LevelListID _levelListID;
		private bool _editMode;

		protected override LevelType GetLevelType()
		{
			return LevelType.AdminDailyChallenge;
		}

		public override LevelListID GetLevelListID()
		{
			if (_levelListID == null)
			{
				_levelListID = new LevelListID(LevelType.AdminDailyChallenge);
			}
			return _levelListID;
		}

		protected override void AddPagesLayoutComponent(GameObject levelLayout)
		{
			EditablePagesLayout layout = levelLayout.AddComponent<EditablePagesLayout>();
			// A move changes the days of two puzzles, so the buttons are refreshed after each one.
			layout.OrderChangesReqButtonRefresh = true;
			_pagesLayouts = new IPagesLayout[] { layout };
		}

		protected override void HandleLevelButtonPressed(LevelSelectButton button)
		{
			base.HandleLevelButtonPressed(button);
			SetEditMode(false);
		}

		private void HandleEditButtonPressed()
		{
			if (_focusMode || _inputsBlocked)
			{
				return;
			}

			SetEditMode(!_editMode);
		}

		private void SetEditMode(bool editMode)
		{
			_editMode = editMode;
			(_activeLayout as PagesLayout).ToggleEditMode(_editMode);

			// The days moved while editing are sent once editing ends.
			if (!editMode)
			{
				AdminDailyLevelList list = AbstractSingleton<SaveLoadManager>.Instance.GetLevelList(GetLevelListID()) as AdminDailyLevelList;
				if (list != null)
				{
					list.SavePositions();
				}
			}
		}

		protected override void RegisterEvents()
		{
			base.RegisterEvents();
			_editButton.onClick.AddListener(HandleEditButtonPressed);
		}

		protected override void UnregisterEvents()
		{
			base.UnregisterEvents();
			_editButton.onClick.RemoveListener(HandleEditButtonPressed);
		}
	}
}
