using UnityEngine;
using I2.Loc;

namespace LandeTor
{
	/// <summary>
	/// Admin screen for the story puzzles: the admin copy of the story list, laid out as editable
	/// pages. Puzzles can be reordered, duplicated and deleted, opened in the builder, and proofed
	/// again to set their move count.
	/// </summary>
	public class AdminEditScreen : AbstractLevelSelectScreen
	{
		[SerializeField] private UIButton _editButton;

		private LevelListID _levelListID;
		private bool _editMode;

		protected override LevelType GetLevelType()
		{
			return LevelType.AdminEdit;
		}

		public override LevelListID GetLevelListID()
		{
			if (_levelListID == null)
			{
				_levelListID = new LevelListID(LevelType.AdminEdit);
			}
			return _levelListID;
		}

		protected override void AddPagesLayoutComponent(GameObject levelLayout)
		{
			_pagesLayouts = new IPagesLayout[] { levelLayout.AddComponent<EditablePagesLayout>() };
		}

		protected override void HandleLevelButtonPressed(LevelSelectButton button)
		{
			base.HandleLevelButtonPressed(button);

			// Opening a puzzle always leaves reorder mode.
			SetEditMode(false);
		}

		protected override void HandleLevelInfoButtonPressed(LevelInfoButton button)
		{
			base.HandleLevelInfoButtonPressed(button);

			if (!_focusMode || LevelInFocus == null)
			{
				return;
			}

			switch (button)
			{
				case LevelInfoButton.Duplicate:
					HandleHomeButtonPressed(false);
					(_activeLayout as PagesLayout).DuplicateLevel(_buttonInFocus);
					break;

				case LevelInfoButton.Delete:
					SingletonPrefab<OverlayManager>.Instance.QueueOverlay(
						new OverlayInfo(ScriptLocalization.Get("_POPT_DELETEWARN"),
							ScriptLocalization.Get("_POPM_DELETEWARN"),
							new string[] { ScriptLocalization.Get("_POPB_DELETE"), ScriptLocalization.Get("_POPB_CANCEL") },
							delegate(int y) { if (y == 0) DeleteFocusLevel(); }));
					break;

				case LevelInfoButton.Publish:
					// Proofing solves the puzzle again to store its move count and solution.
					OpenLevel(LevelInFocus, LevelPlayMode.Proof);
					break;
			}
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
