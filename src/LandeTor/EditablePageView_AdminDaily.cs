/*
 * Admin daily variant that moves no buttons itself. Move presses skip the edge checks and only
 * report the button's current index and direction through OnLevelOrderUpdated. Delete presses
 * report position -100 with true through the same call, rather than raising OnLevelDeleted.
 */
using UnityEngine;

namespace LandeTor
{
    public class EditablePageView_AdminDaily : EditablePageView
    {
        protected override void HandleMoveLeftPressed(LevelSelectButton button)
        {                     
            HandleLevelMoved(button, true);                       
        }
        
        protected override void HandleMoveRightPressed(LevelSelectButton button)
        { 
            HandleLevelMoved(button, false);                      
        }
        
        protected override void HandleLevelMoved(LevelSelectButton button, bool left)
        {
            int pos = _levelButtons.IndexOf(button);                      
            OnLevelOrderUpdated(button.LevelInfo, pos, !left);
        }

        protected override void HandleDeleteLevelPressed(LevelSelectButton button)
        {            
            OnLevelOrderUpdated(button.LevelInfo, -100, true);
        }    
    }
}
