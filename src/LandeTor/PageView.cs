/*
 * Lays out a grid of level-select buttons, 3 columns by 2 rows by default, that are created lazily
 * from a prefab and reused. LayoutLevels fills the buttons from a LevelInfo array and hides slots
 * whose entry is null. Each button's events are re-raised through the page's own events, so
 * listeners subscribe once per page rather than per button. A LockedLevelsOverlay swallows button
 * presses while it is locked. InitialiseGroups must run before the button or overlay members are
 * used; LayoutLevels and LayoutBlankLevels call it themselves.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace LandeTor{
	public abstract class PageView : AbstractPageView {
		public delegate void LevelButtonEvent(LevelSelectButton button);
		public event LevelButtonEvent EventButtonPressed;
		public event LevelButtonEvent EventDeleteButtonPressed;
		public event LevelButtonEvent EventLevelDataLoaded;
		public event LevelButtonEvent EventLevelMovedOffPageRight;
		public event LevelButtonEvent EventLevelMovedOffPageLeft;
		public event LevelButtonEvent EventLevelImageLoaded;
		public delegate void FavouriteEvent(LevelSelectButton button, bool favourited);
		public event FavouriteEvent EventFavouriteToggled;
		public delegate void EndlessChangeEvent(LevelSelectButton button, int state);
		public event EndlessChangeEvent EventEndlessChanged;

        public delegate void PageOrderEvent(LevelInfo info, int index, bool forward);
        public event PageOrderEvent EventLevelOrderUpdated;

        public delegate void UnlockEvent();
        public event UnlockEvent EventFullGameUnlocked;

        public bool Loaded {get; private set;}

		/// <summary>
		/// Fixed count used by the static CalculateNumStoryPages, independent of any overridden
		/// grid size.
		/// </summary>
		public const int STORY_PUZZLES_PER_PAGE = 6;
		private const float IPHONE_X_PUZZLE_SCALE = 0.86f;

		[SerializeField]
		private GameObject _levelPrefab;
		protected Transform _levelsParent;
		private bool _editMode;
		private LockedLevelsOverlay _lockedOverlay;

		protected List<LevelSelectButton> _levelButtons;
		protected int _numLevels;

		/// <summary>
		/// -1 means not yet measured; SetLevelButtonPosition takes it from the first button's
		/// RectTransform width and reuses it for later buttons.
		/// </summary>
		protected float _width = -1;

		public override int GetItemsPerPage(){
			return GET_PUZZLES_PER_PAGE();
		}

		public virtual int GET_PUZZLES_PER_PAGE(){
			return GET_COLUMNS() * GET_ROWS();
		}

		protected virtual int GET_COLUMNS() {
			return 3;
		}
		protected virtual int GET_ROWS() {
			return 2;
		}

		/// <summary>
		/// Picks the vertical drop of the second row by list type. Workshop and own-online lists
		/// use 672. Latest, popular and admin-style lists use the user height, which is 640 for
		/// admins and the default otherwise. Every other type uses the default of 771, or 683 on
		/// iPhone X.
		/// </summary>
		protected virtual int GET_LOWER_ROW_HEIGHT(LevelType type) {
			if(type == LevelType.LocalWorkshop || type == LevelType.OnlineSelf) {
				return GET_LOWER_ROW_WORKSHOP_HEIGHT();
			}else if(type == LevelType.OnlineLatest || type == LevelType.OnlinePopular || AdminLevelType(type)) {
				return GET_LOWER_ROW_USER_HEIGHT();
			}
			return GET_LOWER_ROW_HEIGHT();
		}

		protected virtual int GET_LOWER_ROW_HEIGHT(){
			if(LayoutHelper.IsIphoneX()) {
				return 683;
			}
			return 771;
		}

		protected virtual int GET_LOWER_ROW_WORKSHOP_HEIGHT(){
			return 672;
		}

		protected virtual int GET_LOWER_ROW_USER_HEIGHT(){
			return AdminSettings.IsAdmin ? 640 : GET_LOWER_ROW_HEIGHT();
		}

		/// <summary>
		/// Each part is created only once, so repeated calls from LayoutLevels and
		/// LayoutBlankLevels are harmless.
		/// </summary>
		public override void InitialiseGroups() {
			if (_levelsParent == null){
				_levelsParent = new GameObject("LevelsParent").transform;
				_levelsParent.SetParent(transform, false);
			}

			if (_levelButtons == null) {
				_levelButtons = new List<LevelSelectButton>();
			}

			if (_lockedOverlay == null){
				_lockedOverlay = new LockedLevelsOverlay();
				_lockedOverlay.Init(_levelsParent, -transform.parent.localPosition.y - transform.localPosition.y);
                // Paired with the unsubscribe in OnDestroy.
                _lockedOverlay.EventFullGameUnlocked += HandleFullGameUnlocked;
			}
		}

        private void OnDestroy() {
            if(_lockedOverlay != null) {
                _lockedOverlay.EventFullGameUnlocked -= HandleFullGameUnlocked;
            }
        }

        private void HandleFullGameUnlocked() {
            if(EventFullGameUnlocked != null) {
                EventFullGameUnlocked();
            }
        }

		/// <summary>
		/// Only the first GET_PUZZLES_PER_PAGE entries are used, and slots beyond levels.Length are
		/// left as they were. With disableFrom 2, buttons 3 to 5 are disabled and 0 to 2 enabled;
		/// -1 disables none. A null array returns before Populated is touched, but an empty one
		/// still marks the page populated.
		/// </summary>
		public void LayoutLevels(LevelInfo[] levels, int disableFrom = -1) {
			InitialiseGroups();
			if (levels == null) {
                return;
            }
			// Reset so the count ends up equal to the number of non-null entries laid out.
			_numLevels = 0;
			for (int i = 0; i < GET_PUZZLES_PER_PAGE(); i++) {
				if (levels.Length > i) {
					if (levels[i] != null) {
						if (_levelButtons.Count <= i) {
							AddLevel(i);
						}
						_levelButtons[i].gameObject.SetActive(true);
						_levelButtons[i].SetLevel(levels[i], false);
						_levelButtons[i].ToggleInfoBar(_levelButtons[i].LevelInfo.ShowInfoBar());
						_levelButtons[i].ToggleDisabled(disableFrom != -1 && i > disableFrom, false);
                        _levelButtons[i].transform.localScale = GetPuzzleScale();
                        AddToNumLevels(1);
					}else if(_levelButtons.Count > i) {
						_levelButtons[i].gameObject.SetActive(false);
					}
				}
			}
			Populated = true;
			LevelLayoutComplete();
		}

		protected virtual void LevelLayoutComplete(){}

		public void AddToNumLevels(int numLevels) {
			_numLevels += numLevels;
		}

		/// <summary>
		/// index is inclusive. The animated sequence needs an active GameObject because Unity
		/// cannot start a coroutine on an inactive one; otherwise buttons are enabled at once
		/// without animation.
		/// </summary>
		public void EnableAllLevelsTo(int index, bool sequence = true){
			if (sequence && gameObject.activeSelf){
				StartCoroutine(EnableAllLevelsSequence(index));	
			}else{
				for (int i = 0; i < _levelButtons.Count; i++) {
					if (i <= index){
						_levelButtons[i].ToggleDisabled(false, false);
					}
					
				}
			}
		}
		
		public void UpdateFavourite(LevelInfo levelInfo, bool favourited) {
			for (int i = 0; i < _levelButtons.Count; i++) {
				if (_levelButtons[i].LevelInfo == levelInfo){
					_levelButtons[i].UpdateFavourite(levelInfo.NumStars, favourited);
				}
			}
		}

		public void UpdateEndless(LevelInfo levelInfo, int state) {
			for (int i = 0; i < _levelButtons.Count; i++) {
				if (_levelButtons[i].LevelInfo == levelInfo){
					_levelButtons[i].UpdateEndless(state);
				}
			}
		}

	    public void DeleteLevel(LevelInfo levelInfo) {
            for(int i = 0; i < _levelButtons.Count; i++) {
                if(_levelButtons[i].LevelInfo == levelInfo) {
                    _levelButtons[i].DeleteButtonPressed();
                }
            }
        }

		/// <summary>
		/// Waits one second, then 0.2 seconds per button, including buttons beyond index. Six
		/// buttons therefore take about 2.2 seconds.
		/// </summary>
		IEnumerator EnableAllLevelsSequence(int index){
            yield return new WaitForSeconds(1);
			for (int i = 0; i < _levelButtons.Count; i++) {
				if (i <= index){
					_levelButtons[i].ToggleDisabled(false, true);
				}
				yield return new WaitForSeconds(0.2f);
			}
		}

		public void ToggleOverlay(LockedOverlayType type, bool locked) {
			_lockedOverlay.ToggleOverlay(type, locked, 1);
		}

		/// <summary>
		/// False before InitialiseGroups has created the overlay.
		/// </summary>
		public bool Locked {
			get { return _lockedOverlay != null && _lockedOverlay.Locked; }
		}

		public void HideOverlayButStillLock() {
			_lockedOverlay.HideButStillLock();
		}

		public void UnlockOverlay() {
			_lockedOverlay.Unlock();
		}

		public void SetScoreRequirement(int score){
			_lockedOverlay.SetTarget(score);
		}

		public void UnlockScoreOverlay(){
			_lockedOverlay.UnlockScoreOverlay();
		}

		/// <summary>
		/// Activates the full grid but marks the page unpopulated, so PageHandler.CheckAllPopulated
		/// will still request content for it.
		/// </summary>
		public void LayoutBlankLevels() {
			InitialiseGroups();
			for (int i = 0; i < GET_PUZZLES_PER_PAGE(); i++) {
				if (_levelButtons.Count <= i) {
					AddLevel(i);
				}
				_levelButtons[i].gameObject.SetActive(true);
			}
			Populated = false;
		}

		/// <summary>
		/// Buttons are cleared rather than destroyed, so the next layout reuses them.
		/// </summary>
		public override void Clear() {
			gameObject.SetActive(false);
			for (int i = 0; i < _levelButtons.Count; i++) {
				_levelButtons[i].Clear();
			}
			Populated = false;
			_numLevels = 0;
		}

		/// <summary>
		/// Empty means no button holds a LevelInfo.
		/// </summary>
		public bool IsEmpty() {
			for (int i = 0; i < _levelButtons.Count; i++) {
				if (_levelButtons[i].LevelInfo != null) {
					return false;
				}
			}
			return true;
		}

		public void ToggleEditMode(bool enabled) {
			_editMode = enabled;
			for(int i = 0; i < _levelButtons.Count; i++) {
				if(!_levelButtons[i].NewLevelButton) {
					_levelButtons[i].ToggleEditMode(enabled);
				}
			}
		}
		
		public int GetNumLevels(){
			return _numLevels;
		}

		/// <summary>
		/// Only drops the references; the button GameObjects are not destroyed here. Buttons
		/// flagged NewLevelButton skip unregistering.
		/// </summary>
		public void DeleteAllButtons() {
			for(int i = 0; i < _levelButtons.Count; i++) {
				if(!_levelButtons[i].NewLevelButton) {
					UnregisterButtonEvents(_levelButtons[i]);
				}
			}
			_levelButtons.Clear();
		}

		/// <summary>
		/// Returns the first button whose level has the given GUID, or null.
		/// </summary>
		public LevelSelectButton GetLastButton(string guid){
			for (int i = 0; i < _levelButtons.Count; i++) {
				if (_levelButtons[i].LevelInfo.GUID == guid){
					return _levelButtons[i];
				}
			}
			return null;
		}

		public LevelSelectButton GetButtonAtIndex(int index){
			if (_levelButtons.Count <= index){
				return null;
			}
			return _levelButtons[index];
		}

		public int GetIndexOfButton(LevelSelectButton button){
			for (int i = 0; i < _levelButtons.Count; i++) {
				if (_levelButtons[i] == button){
					return i;
				}
			}
			return -1;
		}

		public bool ContainsButton(LevelSelectButton button) {
			return _levelButtons.Contains(button);
		}

		public void ToggleAllSharedMaterial(bool shared) {
			for(int i = 0; i < _levelButtons.Count; i++) {
				_levelButtons[i].ToggleSharedMaterial(shared);
			}
		}

		/// <summary>
		/// The new button takes the current edit mode, so buttons created after ToggleEditMode
		/// match the existing ones.
		/// </summary>
		protected LevelSelectButton AddLevel(int index){
			var levelTransform = CreateLevelButton(index);
			var levelButton = levelTransform.GetComponent<LevelSelectButton>();
			levelButton.ToggleEditMode(_editMode);
			_levelButtons.Add(levelButton);
			RegisterButtonEvents(levelButton);
			return levelButton;
		}

		protected virtual void RegisterButtonEvents(LevelSelectButton button) {
			button.EventButtonPressed += HandleLevelButtonPressed;
			button.EventLevelDataLoaded += HandleLevelDataLoaded;
			button.EventLevelIsInvalid += HandleLevelIsInvalid;
			button.EventImageLoaded += HandleLevelImageLoaded;
			button.EventFavouriteToggled += HandleFavouriteToggled;
			button.EventEndlessChanged += HandleEndlessChanged;
		}

		protected virtual void UnregisterButtonEvents(LevelSelectButton button) {
			button.EventButtonPressed -= HandleLevelButtonPressed;
			button.EventLevelDataLoaded -= HandleLevelDataLoaded;
			button.EventLevelIsInvalid -= HandleLevelIsInvalid;
			button.EventImageLoaded -= HandleLevelImageLoaded;
			button.EventFavouriteToggled -= HandleFavouriteToggled;
			button.EventEndlessChanged -= HandleEndlessChanged;
		}

		/// <summary>
		/// Presses are dropped while the overlay is locked.
		/// </summary>
		protected void HandleLevelButtonPressed(LevelSelectButton button) {
            if (_lockedOverlay != null && _lockedOverlay.Locked){
                return;
            }
			if (EventButtonPressed != null) {
				EventButtonPressed(button);
			}
		}

		protected virtual void HandleLevelIsInvalid(LevelSelectButton button) {
			DeleteLevel(button);
		}

		/// <summary>
		/// The button leaves the list at once, so later indices shift down by one. The GameObject
		/// is destroyed only when the fade finishes. The level's screenshot is deleted by GUID.
		/// </summary>
		protected void DeleteLevel(LevelSelectButton button) {
			Screenshot.DeleteScreenshot(button.LevelInfo.GUID);
			_levelButtons.Remove(button);
			UnregisterButtonEvents(button);
			button.FadeOut(() => {
				Destroy(button.gameObject);
			});
			AddToNumLevels(-1);
		}

		protected Transform SetLevelButtonPosition(Transform trans, int index){
			if (_width < 0) {
				_width = trans.GetComponent<RectTransform>().rect.width;
			}
			var pos = GetPositionForIndex(index);
            var scale = GetPuzzleScale();
			trans.SetParent(_levelsParent, false);
			trans.localPosition = pos;
			trans.localScale = scale;
			return trans;
		}

		/// <summary>
		/// With screen width W and button width w, the gap is (W - 3w - 10) / 3 and the interval is
		/// w plus that gap, so three intervals equal W - 10. Indices 0, 1 and 2 sit at -interval, 0
		/// and +interval, centring the top row. For index 3, 3·interval - interval - (W - 10) gives
		/// -interval, so the second row lines up under the first and drops by the lower-row height.
		/// </summary>
		protected virtual Vector3 GetPositionForIndex(int index) {
			float padding = 5;
			float totalPadding = AbstractScreen.SCREEN_WIDTH - (_width * GET_COLUMNS() + padding * 2);
			float betweenPadding = totalPadding / GET_COLUMNS();
			float interval = _width + betweenPadding;
			float thirdRowOffset = GET_LOWER_ROW_HEIGHT(_levelType);
            var extra = index < GET_COLUMNS() ? Vector3.zero : new Vector3(AbstractScreen.SCREEN_WIDTH - padding * 2, thirdRowOffset, 0);
			return new Vector3(interval * index - interval, 0, 0) - extra;
		}

        /// <summary>
        /// Shrinks buttons on iPhone X; Z stays 1.
        /// </summary>
        public static Vector3 GetPuzzleScale() {
            if(LayoutHelper.IsIphoneX()) {
                return new Vector3(IPHONE_X_PUZZLE_SCALE, IPHONE_X_PUZZLE_SCALE, 1);
            }
            return Vector3.one;
        }

        /// <summary>
        /// Protected raisers for subclasses; each checks for listeners before invoking.
        /// </summary>
        protected void OnLevelDeleted(LevelSelectButton button) {
			if (EventDeleteButtonPressed != null) {
				EventDeleteButtonPressed(button);
			}
		}

		protected void OnLevelMovedOffPageLeft(LevelSelectButton button) {
			if (EventLevelMovedOffPageLeft != null) {
				EventLevelMovedOffPageLeft(button);
			}
		}

		protected void OnLevelMovedOffPageRight(LevelSelectButton button) {
			if (EventLevelMovedOffPageRight != null) {
				EventLevelMovedOffPageRight(button);
			}
		}

        protected void OnLevelOrderUpdated(LevelInfo info, int levelIndex, bool forward) {
            if(EventLevelOrderUpdated != null) {
                EventLevelOrderUpdated(info, levelIndex, forward);
            }
        }

		void HandleLevelDataLoaded(LevelSelectButton button){
			if (EventLevelDataLoaded != null) {
				EventLevelDataLoaded(button);
			}
		}

		void HandleLevelImageLoaded(LevelSelectButton button){
			if (EventLevelImageLoaded != null) {
				EventLevelImageLoaded(button);
			}
		}

		private void HandleFavouriteToggled(LevelSelectButton button, bool favourited){
			if (EventFavouriteToggled != null) {
				EventFavouriteToggled(button, favourited);
			}
		}

		private void HandleEndlessChanged(LevelSelectButton button, int state) {
			if (EventEndlessChanged != null) {
				EventEndlessChanged(button, state);
			}
		}

		Transform CreateLevelButton(int index){
			var newLevelButton = GameObject.Instantiate(_levelPrefab);
			Transform levelButton = newLevelButton.transform;
			return SetLevelButtonPosition(levelButton, index);
		}

		/// <summary>
		/// Ceiling division: 13 puzzles at 6 per page give 2 full pages plus 1, so 3 pages; 0
		/// puzzles give 0.
		/// </summary>
		public override int CalculateNumPages(int numPuzzles){
			int numPages = numPuzzles / GET_PUZZLES_PER_PAGE();
			if (numPuzzles % GET_PUZZLES_PER_PAGE() != 0){
				numPages += 1;
			}
			return numPages;
		}

		public static int CalculateNumStoryPages(int numPuzzles){
			int numPages = numPuzzles / STORY_PUZZLES_PER_PAGE;
			if (numPuzzles % STORY_PUZZLES_PER_PAGE != 0){
				numPages += 1;
			}
			return numPages;
		}

		/// <summary>
		/// Username lists are grouped with the admin types here.
		/// </summary>
		private bool AdminLevelType(LevelType type) {
			return type == LevelType.AdminAllTime || type == LevelType.AdminMoves || type == LevelType.AdminPalette || type == LevelType.AdminQuality
				|| type == LevelType.AdminReports || type == LevelType.Username || type == LevelType.AdminEndless;
		}

		/// <summary>
		/// True only when every button's endless state is non-zero, and also when there are no
		/// buttons.
		/// </summary>
		public bool AdminEndlessAllOn() {
			int level_count = _levelButtons == null ? 0 : _levelButtons.Count;
			for(int i = 0; i < level_count; ++i) {
				if(_levelButtons[i].GetEndlessState() == 0) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Maps true to 1 and false to 0 and routes the value through each button's own endless
		/// handler.
		/// </summary>
		public void AdminEndlessSetAll(bool value) {
			int level_count = _levelButtons == null ? 0 : _levelButtons.Count;
			for(int i = 0; i < level_count; ++i) {
				_levelButtons[i].HandleEndlessChanged(value ? 1 : 0);
			}
		}
	}
}
