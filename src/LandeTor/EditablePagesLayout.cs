/*
 * Extends the page layout so a level list shown six per page can be edited in place: levels can be
 * deleted, duplicated, added, or dragged across page edges. Each edit updates both save data and
 * the visible page views. It then re-subscribes page events and rebuilds later pages through
 * RecreateAllPages. Buttons shift between neighbouring pages so the current page stays filled, and
 * a further level is pulled from save data when the next page runs short. Reorders set a flag, so
 * OnViewChanged later invalidates the saved list.
 */
using UnityEngine;
using System;

namespace LandeTor
{
    public class EditablePagesLayout : PagesLayout
    {
        /// <summary>
        /// When set, every reorder reloads level info on all LevelSelectButtons in the scene, not
        /// only on the pages involved.
        /// </summary>
        public bool OrderChangesReqButtonRefresh = false;
        /// <summary>
        /// Set by every reorder; OnViewChanged reads it to decide whether the saved list must be
        /// invalidated.
        /// </summary>
        private bool _orderChanged = false;

        public override void ClearAllPages()
        {
            base.ClearAllPages();
        }

        public override void OnViewChanged()
        {
            if (_orderChanged)
            {
                // Only a reorder sets the flag, so deletes and duplicates alone don't invalidate
                // the list here.
                AbstractSingleton<SaveLoadManager>.Instance.InvalidateLevelList(_levelListID);
            }
        }
        
        #region Editing
        protected override void RegisterPageEvents(PageView page)
        {
            base.RegisterPageEvents(page);
            page.EventDeleteButtonPressed += HandleDeleteLevelPressed;
            page.EventLevelMovedOffPageLeft += HandleLevelMovedOffPageLeft;
            page.EventLevelMovedOffPageRight += HandleLevelMovedOffPageRight;
            page.EventLevelOrderUpdated += HandleLevelOrderUpdated;
        }

        protected override void UnregisterPageEvents(PageView page)
        {
            base.UnregisterPageEvents(page);
            page.EventDeleteButtonPressed -= HandleDeleteLevelPressed;
            page.EventLevelMovedOffPageLeft -= HandleLevelMovedOffPageLeft;
            page.EventLevelMovedOffPageRight -= HandleLevelMovedOffPageRight;
            page.EventLevelOrderUpdated -= HandleLevelOrderUpdated;
        }

        private void HandleDeleteLevelPressed(LevelSelectButton button)
        {
            DeleteLevel(button);

            // Destroy page if now empty
            if (CurrentPageView().IsEmpty() && _levelListID.Type != LevelType.Favourites)
            {
                ClearPage(_pageHandler.CurrentPage);
                OnPageCleared();
            }

            // Clear next page if now empty
            if (_pageHandler.PoolContainsPage(_pageHandler.CurrentPage + 1)
                && GetPageAtIndex(_pageHandler.CurrentPage + 1).IsEmpty())
            {
                ClearPage(_pageHandler.CurrentPage + 1);
            }
        }

        private void DeleteLevel(LevelSelectButton button)
        {
            // Captured before the puzzle count drops, so RecreateAllPages can compare it with the
            // new count.
            int oldPageCount = PageView.CalculateNumStoryPages(_puzzleCount);

            // Check next page to see if we need to collect a replacement
            LevelSelectButton collectedButton = null;
            if (_pageHandler.PoolContainsPage(_pageHandler.CurrentPage + 1))
            {
                EditablePageView nextPage = GetPageAtIndex(_pageHandler.CurrentPage + 1) as EditablePageView;
                // The next page's first button is taken to fill the gap on the current page, and
                // the next page's level count drops by one to match.
                collectedButton = nextPage.ExtractFirstLevel(true);
                nextPage.AddToNumLevels(-1);

                if (collectedButton != null)
                {
                    int cNumLevelsNext = nextPage.GetNumLevels();
                    int cCurrentIndex = 6 * _pageHandler.CurrentPage;
                    // On page 1 (first index 6) with 5 levels left next, this is 5 + 6 + 6 = 17;
                    // the level at index 18 is fetched only when _puzzleCount exceeds 18.
                    int cLastCurrentIndex = cNumLevelsNext + 6 + cCurrentIndex;

                    // Fetch replacement for next level if we took the last level of the next page.
                    if (cNumLevelsNext == 5 && _puzzleCount - 1 > cLastCurrentIndex)
                    {
                        LevelInfo[] levelInfo =
                            AbstractSingleton<SaveLoadManager>.Instance.GetLevels(_levelListID, cLastCurrentIndex + 1,
                                1, LevelLoadFailedCallback);
                        // One level was requested, so only the first array entry is used.
                        nextPage.AddReplacement(levelInfo[0]);
                    }
                }
            }

            // Delete level and reset page listeners
            EditablePageView currentPage = CurrentPageView() as EditablePageView;
            // The collected button is passed along, or null when no next page is pooled.
            currentPage.RemoveLevel(button, collectedButton);
            // Admin daily challenges are deleted through OnlineManager, whose callback stores the
            // result on Deleted. Every other type is deleted from local user levels by GUID.
            if (button.LevelInfo.Type == LevelType.AdminDailyChallenge)
            {
                // A queued daily is online: it is marked deleted there, and players no longer get it.
                LevelInfo deleted = button.LevelInfo;
                SingletonPrefab<OnlineManager>.Instance.DeletePublishedLevel(deleted.GUID, s => deleted.Deleted = s);
            }
            else
            {
                AbstractSingleton<SaveLoadManager>.Instance.DeleteUserLevel(button.LevelInfo.GUID);
            }
            // Unsubscribing before subscribing again keeps each handler attached once, since a
            // second += of the same handler would make it run twice.
            UnregisterPageEvents(currentPage);
            RegisterPageEvents(currentPage);
            _puzzleCount--;

            // Update page count
            OnPuzzleCountUpdated();

            // Pages after the current one are rebuilt so they show the list shifted by the
            // deletion.
            RecreateAllPages(oldPageCount);
        }

        private void LevelLoadFailedCallback()
        {
            Debug.Log("WAP WAP WAPPPPPPPP...  FAILURE");
        }

        private void HandleLevelMovedOffPageLeft(LevelSelectButton button)
        {
            HandleLevelMovedOffPage(button, true);
        }

        private void HandleLevelMovedOffPageRight(LevelSelectButton button)
        {
            HandleLevelMovedOffPage(button, false);
        }

        private void HandleLevelMovedOffPage(LevelSelectButton button, bool left)
        {
            // Left targets the previous page and right the next; a move toward a page that isn't
            // pooled is ignored.
            int targetIndex = _pageHandler.CurrentPage + (left ? -1 : 1);
            if (!_pageHandler.PoolContainsPage(targetIndex))
            {
                return;
            }

            // Get pages
            EditablePageView currentView = CurrentPageView() as EditablePageView;
            EditablePageView targetView = GetPageAtIndex(targetIndex) as EditablePageView;
            // A left move trades with the previous page's last button and a right move with the
            // next page's first, so the two buttons cross the edge in opposite directions.
            LevelSelectButton swappedButton = left ? targetView.ExtractLastLevel() : targetView.ExtractFirstLevel(false);

            // Swap and reset listeners
            currentView.SwapLevel(button, swappedButton, !left);
            targetView.SwapLevel(swappedButton, button, left);

            UnregisterPageEvents(currentView);
            RegisterPageEvents(currentView);
            UnregisterPageEvents(targetView);
            RegisterPageEvents(targetView);

            // Handle order change
            HandleLevelOrderUpdated(button.LevelInfo, left ? 0 : 5, !left);

            // Notify user layout changed
            if (left)
            {
                OnMovedOffLeft();
            }
            else
            {
                OnMovedOffRight();
            }
        }

        private void HandleLevelOrderUpdated(LevelInfo info, int levelIndex, bool forward)
        {
            // Six slots per page: page 2 slot 3 gives 12 + 3 = 15.
            int cAbsIndex = 6 * _pageHandler.CurrentPage + levelIndex;
            if (_levelListID.Type == LevelType.LocalWorkshop)
            {
                // LocalWorkshop lists are stored one position lower, so page 1 slot 0 is saved as
                // 5 rather than 6.
                cAbsIndex--;
            }
            AbstractSingleton<SaveLoadManager>.Instance.SaveElementMoved(_levelListID, info, cAbsIndex, forward);
            _orderChanged = true;

            if (OrderChangesReqButtonRefresh)
            {
                LevelSelectButton[] buttons = FindObjectsOfType<LevelSelectButton>();
                if (buttons != null)
                {
                    for (int i = 0, count = buttons.Length; i < count; i++)
                    {
                        buttons[i].LevelInfoReload();                            
                    }
                }
            }

        }

        public override void DuplicateLevel(LevelSelectButton button)
        {
            // A result of -1 means the button isn't on the current page; then only a warning is
            // logged and nothing is saved.
            int currentIndex = CurrentPageView().GetIndexOfButton(button);
            if (currentIndex != -1)
            {
                int cAbsoluteIndex = 6 * _pageHandler.CurrentPage + currentIndex;
                // The save manager gets the original's absolute index and returns the new copy's
                // info, which the coroutine then displays.
                LevelInfo duplicatedLevel = AbstractSingleton<SaveLoadManager>.Instance.SaveElementDuplicated(
                    _levelListID, button.LevelInfo, cAbsoluteIndex);
                
                StartCoroutine(DuplicateRoutine(button, duplicatedLevel, currentIndex));
            }
            else
            {
                Debug.LogWarning("Button not found in current page. Something ain't right.");
            }
        }

        public override void AddLevel(LevelInfo level)
        {
            // Taken before the save so the rebuild can tell whether a page was added.
            int oldPageCount = PageView.CalculateNumStoryPages(_puzzleCount);

            // Update the level
            AbstractSingleton<SaveLoadManager>.Instance.SaveElementDuplicated(new LevelListID(LevelType.LocalWorkshop),level, 0);
            
            // Passing false rebuilds the current page too, since every shown level moves one
            // place.
            RecreateAllPages(oldPageCount, false);
            UnregisterPageEvents(CurrentPageView());
            RegisterPageEvents(CurrentPageView());

            OnPuzzleCountUpdated();
            HandleLevelCountUpdated(_levelListID, _puzzleCount + 1);
        }

        public override int GetFullLevelIndex(LevelSelectButton button)
        {
            int currentIndex = CurrentPageView().GetIndexOfButton(button);
            if (currentIndex != -1)
            {
                // Page 3 slot 4 gives 18 + 4 = 22; a button not on the current page yields 0.
                return 6 * _pageHandler.CurrentPage + currentIndex;
            }
            return 0;
        }
        #endregion
        private System.Collections.IEnumerator DuplicateRoutine(LevelSelectButton button, LevelInfo levelCopy, int originalIndex)
        {
            // Recorded before the delay, while _puzzleCount still has its earlier value.
            int cOldPageCount = PageView.CalculateNumStoryPages(_puzzleCount);
            yield return new WaitForSeconds(0.3f);

            // Don't show duplicate until on correct page for clarity.
            if (originalIndex < 5)
            {
                // The clone goes into the original's parent and gets the duplicate's level with
                // the original's image. A slot-5 original would place its copy on the next page,
                // so no local clone is made and only the later rebuild shows it.
                GameObject buttonGO = Instantiate(button.gameObject);
                buttonGO.SetActive(true);
                LevelSelectButton copyButton = buttonGO.GetComponent<LevelSelectButton>();
                copyButton.transform.SetParent(button.transform.parent);
                copyButton.transform.localScale = PageView.GetPuzzleScale();
                copyButton.ToggleIgnoreParentCanvas(false);
                copyButton.SetLevel(levelCopy, false);
                copyButton.SetImage(levelCopy.GUID, button.GetImage());
                copyButton.ToggleScreenshot(true);
                copyButton.SetFade(1f);

                EditablePageView currentView = CurrentPageView() as EditablePageView;
                // A full page of six drops its last button to make room, and the count is lowered
                // to match.
                if (currentView.GetNumLevels() == 6 && originalIndex != 5)
                {
                    Destroy(currentView.ExtractLastLevel().gameObject);
                    currentView.AddToNumLevels(-1);
                }
                // Levels after the original shift one slot forward, then the copy fills the slot
                // just after the original.
                currentView.MoveLevelsForward(originalIndex + 1, _pageHandler.CurrentPage);
                currentView.InsertLevel(copyButton, originalIndex + 1);
            }

            // Rebuilding waits for the end of the frame, after the inserted copy is in place.
            yield return new WaitForEndOfFrame();
            RecreateAllPages(cOldPageCount);
            UnregisterPageEvents(CurrentPageView());
            RegisterPageEvents(CurrentPageView());

            OnPuzzleCountUpdated();
            HandleLevelCountUpdated(_levelListID, _puzzleCount + 1);
        }

        private void RecreateAllPages(int oldPageCount, bool excludeCurrentPage = true)
        {
            // Remove all current and next pages
            System.Collections.Generic.List<int> toBeRemoved = new System.Collections.Generic.List<int>();
            foreach (System.Collections.Generic.KeyValuePair<int, int> pair in _pageHandler.GetLookup())
            {
                // Pages after the current one are selected, or every pooled page when
                // excludeCurrentPage is false.
                if (pair.Key > _pageHandler.CurrentPage || !excludeCurrentPage)
                {
                    toBeRemoved.Add(pair.Key);
                }
            }

            for (int i = 0; i < toBeRemoved.Count; i++)
            {
                ClearPage(toBeRemoved[i]);
            }

            // The new count uses _puzzleCount + 1; when it exceeds oldPageCount, the list has
            // spread onto an extra page.
            int cNewPageCount = PageView.CalculateNumStoryPages(_puzzleCount + 1);

            // Add in deleted pages
            if (cNewPageCount > oldPageCount && !toBeRemoved.Contains(_pageHandler.CurrentPage + 1))
            {
                // This creates the page after the current one when the list grew onto it, even if
                // that page wasn't pooled before.
                toBeRemoved.Add(_pageHandler.CurrentPage + 1);
            }

            for (int i = 0; i < toBeRemoved.Count; i++)
            {
                // Only indices below the new page count are recreated, so a page that no longer
                // exists stays cleared.
                if (toBeRemoved[i] < cNewPageCount)
                {
                    CreatePage(toBeRemoved[i]);
                }
            }
        }
    }
}
