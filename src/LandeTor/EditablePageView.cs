/*
 * Editable page of level buttons whose order in _levelButtons is their slot order, with
 * GetPositionForIndex giving each slot's place. Buttons are added, inserted, swapped, extracted or
 * deleted, and each is subscribed to this page's handlers while it is in the list and unsubscribed
 * when it leaves. Moves are DOTween tweens that kill any running tween first; additions are
 * counted through AddToNumLevels. Move-left and move-right presses swap a button with its
 * neighbour, or at a page edge pass it to the page events; deletes are passed out through
 * OnLevelDeleted.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace LandeTor
{
    public class EditablePageView : PageView
    {
	    /// <summary>
	    /// A button not on this page gives index -1, and indexing the list then throws.
	    /// </summary>
	    public void RemoveLevel(LevelSelectButton button, LevelSelectButton replacement = null)
        {
            RemoveLevel(_levelButtons.IndexOf(button), replacement);
        }

        /// <summary>
        /// One button leaves and one enters, so the level count is not changed.
        /// </summary>
        public void SwapLevel(LevelSelectButton button, LevelSelectButton replacement, bool last)
        {
            UnregisterButtonEvents(button);
            RegisterButtonEvents(replacement);

            _levelButtons.Remove(button);
            // Last means index 5, which needs at least five buttons left after the removal or
            // Insert throws.
            _levelButtons.Insert(last ? 5 : 0, replacement);
            
            replacement.transform.SetParent(_levelsParent);   
            // Killing the running tween keeps an older move from fighting the new one.
            replacement.transform.DOKill();
            replacement.transform.DOLocalMove( GetPositionForIndex(last ? 5 : 0), 0.3f);
        }

        public void AddLevel(LevelSelectButton button)
        {
            RegisterButtonEvents(button);
            
            _levelButtons.Insert(0, button);
            
            button.transform.SetParent(_levelsParent);
            button.transform.DOKill();
            button.transform.DOLocalMove( GetPositionForIndex(0), 0.3f);

            // The new button tweens into slot 0 while the buttons after it snap to their shifted
            // slots at once.
            RepositionLevels(1);
            AddToNumLevels(1);            
        }	

        /// <summary>
        /// Index must be between 0 and Count; the button is placed and scaled at once, with no
        /// tween.
        /// </summary>
        public void InsertLevel(LevelSelectButton button, int index)
        {
            RegisterButtonEvents(button);
            
            _levelButtons.Insert(index, button);
            
            button.transform.SetParent(_levelsParent);
            button.transform.localPosition = GetPositionForIndex(index);
            button.transform.localScale = GetPuzzleScale();

            AddToNumLevels(1);                        
        }

        public void AddReplacement(LevelInfo level)
        {
            // Passing Count asks for a new button at the next free index; RepositionLevels(0) then
            // snaps every button to its slot.
            LevelSelectButton replacement = AddLevel(_levelButtons.Count);
            replacement.SetLevel(level, false);
            replacement.ToggleInfoBar(false);
            
            RepositionLevels(0);
            AddToNumLevels(1);
        }
        
        public LevelSelectButton ExtractFirstLevel(bool reposition = true)
        {
            return ExtractLevelAtIndex(0, reposition);
        }

        public LevelSelectButton ExtractLastLevel()
        {
            // Takes the last slot without repositioning; the result is null when the page is not
            // full.
            return ExtractLevelAtIndex(STORY_PUZZLES_PER_PAGE - 1, false);
        }

        private LevelSelectButton ExtractLevelAtIndex(int index, bool reposition = true)
        {
            // Returns null when there is no button at that index, for example the first slot of an
            // empty page.
            if (_levelButtons.Count <= index)
            {
                return null;
            }
            
            LevelSelectButton button = _levelButtons[index];
            _levelButtons.RemoveAt(index);
                        
            // Once out of the list, the button no longer calls this page's handlers.
            UnregisterButtonEvents(button);

            if (reposition)
            {
                RepositionLevels(0);
            }
           
            return button;
        }
        
        /// <summary>
        /// Deletes the button at index. An optional replacement is added at the end and starts off
        /// the page. After half a second, every button tweens to the slot for its new index.
        /// </summary>
        public void RemoveLevel(int index, LevelSelectButton replacement = null)
        {                     
            LevelSelectButton button = _levelButtons[index];
            _levelButtons.RemoveAt(index);               
            DeleteLevel(button);
            
            if (replacement != null)
            {                
                Transform xform = SetLevelButtonPosition(replacement.transform, STORY_PUZZLES_PER_PAGE);
                // The replacement starts at the slot after the page's last, shifted a further two
                // widths right, so it slides in from off the page.
                xform.localPosition +=  new Vector3(_width * 2, 0, 0);
                
                _levelButtons.Add(replacement);                
                RegisterButtonEvents(replacement);
                AddToNumLevels(1);
            }
            
            // Move levels back to first positions
            for (int i=0; i<_levelButtons.Count; i++)
            {                                   
                Vector3 position = GetPositionForIndex(i);

                _levelButtons[i].transform.DOKill();
                _levelButtons[i].transform.DOLocalMove( position, 0.3f).SetDelay(0.5f); 
            }                   
        }

        /// <summary>
        /// Tweens each button from 'from' one slot to the right, but their list indices stay as
        /// they are. The button met in the last slot is removed and destroyed, and the loop stops
        /// there.
        /// </summary>
        public void MoveLevelsForward(int from, int currentPage)
        {
            for (int i=from; i<_levelButtons.Count; i++)
            {                                               
                if (i == STORY_PUZZLES_PER_PAGE - 1)
                {
                    GameObject obj = _levelButtons[i].gameObject;
                    _levelButtons.Remove(obj.GetComponent<LevelSelectButton>());
                    Destroy(obj);
                    break;
                }
                else
                {
                    _levelButtons[i].transform.DOLocalMove( GetPositionForIndex(i+1), 0.3f);      
                }                
            } 
        }

	    #region EVENT_HANDLING       

        /// <summary>
        /// Sets each button from 'from' onward at its own index's slot through
        /// SetLevelButtonPosition.
        /// </summary>
        private void RepositionLevels(int from = 0)
        {
            for (int i=from; i<_levelButtons.Count; i++)
            {                                   
                SetLevelButtonPosition(_levelButtons[i].transform, i);
            } 
        }

        protected virtual void HandleMoveLeftPressed(LevelSelectButton button)
        {                     
            int pos = _levelButtons.IndexOf(button);
            
            // When slot 0 holds a blank level, the buttons in slots 0 and 1 can't move left.
            if (_levelButtons[0].LevelInfo.BlankLevel && pos <= 1)
            {
                return;
            }

            // The first button leaves the page to the left instead of swapping.
            if (pos == 0)
            {
                OnLevelMovedOffPageLeft(button);
                return;
            }

            HandleLevelMoved(button, true);                       
        }

        protected virtual void HandleMoveRightPressed(LevelSelectButton button)
        { 
            int pos = _levelButtons.IndexOf(button);
                                    
            // On a page that is not full, the last filled button can't move right.
            if (_numLevels < STORY_PUZZLES_PER_PAGE && pos == _numLevels-1)
            {
                return;
            }

            // The button in the last slot of a full page leaves the page to the right.
            if (pos == STORY_PUZZLES_PER_PAGE - 1)
            {                
                OnLevelMovedOffPageRight(button);
                return;
            }

            HandleLevelMoved(button, false);                      
        }

        /// <summary>
        /// Swaps the button with its neighbour: both tween to each other's slots, the list is
        /// reordered to match, and the change is reported with the old position and true for a move
        /// to the right.
        /// </summary>
        protected virtual void HandleLevelMoved(LevelSelectButton button, bool left)
        {
            int pos = _levelButtons.IndexOf(button);
            int newPos = pos + (left ? -1 : 1);
            
            LevelSelectButton replacement = _levelButtons[newPos];                    
            
            button.transform.DOLocalMove( GetPositionForIndex(newPos), 0.3f);            
            replacement.transform.DOLocalMove( GetPositionForIndex(pos), 0.3f);
            
            _levelButtons.RemoveAt(pos);
            _levelButtons.Insert(newPos, button);   

            OnLevelOrderUpdated(button.LevelInfo, pos, !left);
        }

        /// <summary>
        /// Handler lists follow C# += rules, so subscribing twice calls a handler twice; the
        /// Unregister method below must mirror these lines.
        /// </summary>
        protected override void RegisterButtonEvents(LevelSelectButton button)
        {
            base.RegisterButtonEvents(button);

             button.EventDeleteButtonPressed += HandleDeleteLevelPressed;
             button.EventMoveLeftPressed += HandleMoveLeftPressed;
             button.EventMoveRightPressed += HandleMoveRightPressed;
        }

        protected override void UnregisterButtonEvents(LevelSelectButton button)
        {
            base.UnregisterButtonEvents(button);

            button.EventDeleteButtonPressed -= HandleDeleteLevelPressed;
            button.EventMoveLeftPressed -= HandleMoveLeftPressed;
            button.EventMoveRightPressed -= HandleMoveRightPressed;
        }

        protected virtual void HandleDeleteLevelPressed(LevelSelectButton button)
        {
            OnLevelDeleted(button);
        }

        #endregion
    }
}
