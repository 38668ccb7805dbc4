using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AuthServices;
using KamiSaving;
using SaveGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Xunit;

public class SaveTests : GameTest
{
    static readonly LevelListID Story = new LevelListID(LevelType.Story);
    static readonly LevelListID Workshop = new LevelListID(LevelType.LocalWorkshop);

    // The managers the game makes at the start: the save stores, the sign-in services that load the synced
    // save (the preloader's last step), and the ranks the main menu shows, which loads the rank lists.
    static SaveLoadManager Start()
    {
        SaveLoadManager save = SaveLoadManager.Instance;
        AuthServicesManager auth = AuthServicesManager.Instance;
        save.GetActiveRank();
        Host.Step();
        return save;
    }

    // The settings' achievements button signs in to the platform's services first.
    static void SignInFromTheSettings()
    {
        Host.Tap("_settingsButton");
        Host.Run(1f);
        Host.Tap("_gcButton");
        Host.Frames(3);
    }

    // The app is closed and opened again, on this device or (with another data folder) on another one.
    void Restart(string dataPath = null)
    {
        Host.Quit();
        Host.Reset();
        Host.DataPath = dataPath ?? DataPath;
        NewProcess();
    }

    static LevelInfo StoryLevel(SaveLoadManager save, int index)
    {
        LevelInfo level = save.GetLevels(Story, index, 1)[0];
        Host.Step();
        return level;
    }

    // As the level screen records a perfect solve.
    static void Perfect(SaveLoadManager save, LevelInfo level)
    {
        save.SetScoreFor(level.GetScoreGUID(), level.MoveCount);
        save.SaveLevelComplete(level.Type);
    }

    [Fact]
    public void UnreadableStoredSaveStartsEmptyAndIsReplacedByTheNextSave()
    {
        PlayerPrefs.SetString("SPPW_SaveFile", "not a save");
        SaveLoadManager save = Start();
        Assert.Equal(0, save.GetStoryLevelsComplete());

        LevelInfo level = StoryLevel(save, 0);
        Perfect(save, level);
        Host.Frames(2);
        Restart();
        save = Start();

        Assert.Equal(level.MoveCount, save.BestScoreFor(level.GetScoreGUID()));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void StoryListHoldsTheShippedLevels()
    {
        SaveLoadManager save = Start();

        int total = save.GetTotal(Story);
        LevelInfo[] levels = save.GetLevels(Story, 0, total);
        Host.Step();

        Assert.Equal(18, total);
        Assert.All(levels, level => Assert.Equal(LevelInfo.LoadState.Loaded, level.IsLoaded));
        Assert.All(levels, level => Assert.True(level.Tiles.Count > 0 && level.MoveCount > 0));
        Assert.Equal(new[] { 1, 2, 3 }, levels.Select(level => level.StoryPage).Distinct());
        Assert.Equal("Story2-1", levels[6].GUID);
        Assert.True(save.GetStoryPageUnlocked(1));
        Assert.False(save.GetStoryPageUnlocked(2));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void WorkshopPuzzleSavedDuplicatedMovedAndDeletedShowsInThatOrder()
    {
        SaveLoadManager save = Start();
        LevelInfo story = StoryLevel(save, 0);
        // Named here: the game's time-based GUIDs can repeat when made within a hundredth of a second.
        LevelInfo first = new LevelInfo("-Lvl_first", LevelType.LocalWorkshop, story.Tiles, story.Palette);
        LevelInfo second = new LevelInfo("-Lvl_second", LevelType.LocalWorkshop, story.Tiles, story.Palette);

        List<int> counts = new List<int>();
        save.EventLevelCountUpdated += (listID, count) => counts.Add(count);

        save.SaveUserLevelInfo(first);
        // The newest file is listed first; a file's time ticks coarsely, as a player's saves do not.
        System.Threading.Thread.Sleep(20);
        save.SaveUserLevelInfo(second);
        Assert.Equal(new[] { second.GUID, first.GUID }, WorkshopGuids(save));

        LevelInfo copy = save.SaveElementDuplicated(Workshop, second, 1);
        Assert.Equal(new[] { second.GUID, copy.GUID, first.GUID }, WorkshopGuids(save));

        save.SaveElementMoved(Workshop, first, 2, false);
        Assert.Equal(new[] { second.GUID, first.GUID, copy.GUID }, WorkshopGuids(save));

        save.DeleteUserLevel(second.GUID);
        Assert.Equal(new[] { first.GUID, copy.GUID }, WorkshopGuids(save));

        // Saved again from the builder, a puzzle keeps its place.
        save.SaveUserLevelInfo(copy, true);
        Assert.Equal(new[] { first.GUID, copy.GUID }, WorkshopGuids(save));
        Assert.Equal(story.Tiles.Count, save.GetLevels(Workshop, 2, 1)[0].Tiles.Count);
        Assert.Equal(3, counts.Last());
        Assert.Empty(Host.Exceptions);
    }

    // The workshop shows a blank new puzzle first, then the saved puzzles.
    static string[] WorkshopGuids(SaveLoadManager save)
    {
        LevelInfo[] levels = save.GetLevels(Workshop, 0, save.GetTotal(Workshop));
        Host.Step();
        Assert.True(levels[0].BlankLevel);
        return levels.Skip(1).Select(level => level.GUID).ToArray();
    }

    [Fact]
    public void CompletingPuzzlesCrossesIntoTheNextRank()
    {
        SaveLoadManager save = Start();
        RankEntry[] ranks = save.GetRankList(RankPage.Explore).RankEntries;
        RankEntry? rank;
        Assert.False(save.CheckForExploreRanks(out rank));
        for (int i = 0; i < 4; i++)
        {
            save.SaveLevelComplete(LevelType.OnlineLatest);
        }
        Assert.True(save.CheckForExploreRanks(out rank));
        Assert.Equal(ranks[0].ID, rank.Value.ID);
        save.SetHasRank(rank.Value);
        Assert.False(save.CheckForExploreRanks(out rank));

        save.SaveLevelComplete(LevelType.OnlineUser);

        Assert.True(save.CheckForExploreRanks(out rank));
        Assert.Equal(ranks[1].ID, rank.Value.ID);
        Assert.Equal(ranks[1].ID, save.GetHighestExploreRank().Value.ID);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void PerfectStoryPageGivesItsRankAndTheAchievementReachesThePlayerPrefsService()
    {
        SaveLoadManager save = Start();
        for (int i = 0; i < 6; i++)
        {
            Assert.Equal(0, save.GetPagesComplete(LevelType.Story));
            Perfect(save, StoryLevel(save, i));
        }
        Assert.Equal(1, save.GetPagesComplete(LevelType.Story));

        // As the story screen marks a newly completed page.
        RankEntry rank;
        Assert.True(save.GetRankForStoryPage(1, out rank));
        save.SetHasRank(rank);
        Host.Frames(3);
        Assert.Equal(rank.ID, save.GetHighestStoryRank().Value.ID);

        Restart();
        Start();
        IAchievement stored = AuthServicesManager.Instance.GetComponent<ServicePlayerPrefsWrapper>().AchievementsCurrent().Single();
        Assert.Equal(AchievementList.GetAchievementForPage(RankPage.Story, 1).LocalID, stored.id);
        Assert.True(stored.completed);

        // A rank gained since stays the one shown after the next start.
        RankEntry explore = SaveLoadManager.Instance.GetRankList(RankPage.Explore).RankEntries[0];
        SaveLoadManager.Instance.SetHasRank(explore);
        Restart();
        LaunchToMenu();
        Assert.Equal(explore.ID, SaveLoadManager.Instance.GetSelectedRankID());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void CloudSaveRoundTripsAndAMergeKeepsEachVariablesRule()
    {
        LaunchToMenu();
        SaveLoadManager save = SaveLoadManager.Instance;
        ServiceGooglePlay.SignInAllowed = true;
        SignInFromTheSettings();
        LevelInfo level = StoryLevel(save, 0);
        string guid = level.GetScoreGUID();
        save.SetScoreFor(guid, 4);
        save.SaveHintsForLevel(guid, 3);
        save.SetIsFavourite(level, true);
        Host.Frames(2);

        // Another device, played before signing in: a worse score, fewer hints, and un-favourited last.
        Restart(Path.Combine(DataPath, "other device"));
        LaunchToMenu();
        save = SaveLoadManager.Instance;
        save.SetScoreFor(guid, 6);
        save.SaveHintsForLevel(guid, 1);
        save.SetIsFavourite(level, true);
        save.SetIsFavourite(level, false);
        Host.Frames(2);
        SignInFromTheSettings();

        Assert.Equal(4, save.BestScoreFor(guid));
        Assert.Equal(3, save.GetNumHintsForLevel(guid));
        Assert.False(save.GetIsFavourite(guid));
        Assert.Empty(Host.Exceptions);
    }
}
