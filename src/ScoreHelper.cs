/*
 * Sets a level's ScoreIcon to Perfect, Okay or None based on the saved badge. Progress is hidden
 * on levels that need the full game while it is still locked.
 */
using UnityEngine;

public static class ScoreHelper
{
    public static void SetScore(ScoreIcon scoreIcon, LevelInfo levelInfo, bool shouldCheckEndlessSave = false)
    {
        if (scoreIcon == null)
        {
            return;
        }
        // The saved badge is keyed by the level's score GUID and its move count.
        int badge = SaveLoadManager.Instance.ScoreBadgeForGUID(levelInfo.GetScoreGUID(), levelInfo.MoveCount);
        if (shouldCheckEndlessSave)
        {
            // For endless saves the badge is replaced outright: 3 if the level is completed,
            // otherwise 0.
            badge = SaveLoadManager.Instance.EndlessSaveData().HasCompleted(levelInfo.GUID) ? 3 : 0;
        }

        bool worksWithoutFullGame = true;
        // Story pages above 2 and every daily or online level type need the full game. Example:
        // story page 3 while locked always shows None, whatever badge was earned.
        if (levelInfo.Type == LevelType.Story && levelInfo.StoryPage > 2)
        {
            worksWithoutFullGame = false;
        }
        if (levelInfo.Type == LevelType.DailyChallenge || levelInfo.Type == LevelType.OnlineLatest ||
            levelInfo.Type == LevelType.OnlinePopular || levelInfo.Type == LevelType.OnlineSelf ||
            levelInfo.Type == LevelType.OnlineUser)
        {
            worksWithoutFullGame = false;
        }
        
        if (!SaveLoadManager.Instance.IsFullGameUnlocked() && !worksWithoutFullGame)
        {
            badge = 0;
        }
        
        // Any badge other than 2 or 3, such as 0 or 1, falls through to None.
        if (badge == 3)
        {
            scoreIcon.SetStyle(ScoreIconStyle.Perfect, 1, false);
        }
        else if (badge == 2)
        {
            scoreIcon.SetStyle(ScoreIconStyle.Okay, 1, false);
        }
        else
        {
            scoreIcon.SetStyle(ScoreIconStyle.None, 1, false);
        }
    }
}
