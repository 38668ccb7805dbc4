/*
 * Each test starts a fresh process, loads the first scene and advances frames until the preloader
 * object is gone. It then drives the game through the host: it requests screens from the menu
 * singleton, taps named objects and moves time on with Run, Frames or RunUntil before asserting on
 * scene objects and the save singleton. Perfect solves are written straight into the save, so
 * tests reach progress-dependent states without playing puzzles. Every test ends by asserting that
 * the host recorded no exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using KamiSaving;
using LandeTor;
using SaveGame;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Screens, menus and overlays as the game joins them: the first scene starts the game, the main
/// menu requests screens through the MenuManager, popups go through the OverlayManager.
/// </summary>
public class ScreenTests : GameTest
{
    /// <summary>
    /// The singleton is looked up on each access rather than kept in a field, so calls made after a
    /// relaunch go through whatever instance is current then.
    /// </summary>
    private static MenuManager Menus
    {
        get { return AbstractSingleton<MenuManager>.Instance; }
    }

    // The app starts in a new process (nothing of an earlier run held in memory) and runs until
    // the preloader has handed over to the main menu.
    private static void Launch()
    {
        NewProcess();
        FirstScene.Load();
        // RunUntil is given up to 60 seconds; the assertion fails if a Preloader still exists when
        // that time runs out.
        Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectOfType<Preloader>() == null, 60f));
    }

    /// <summary>
    /// Waits up to 10 seconds for an instance of T to exist and for the menu to finish
    /// transitioning, then returns the instance found.
    /// </summary>
    private static T Open<T>(SObject data = null) where T : AbstractScreen
    {
        Menus.RequestScreen(typeof(T), TransitionType.SlideFromBottom, data);
        // Checking only for T's existence could return a screen that is still sliding in, so the
        // test also waits until Transitioning is false.
        Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectOfType<T>() != null && !Menus.Transitioning(), 10f));
        return UnityEngine.Object.FindObjectOfType<T>();
    }

    /// <summary>
    /// The story screen reads Mode and Page from this object; the back-navigation test checks that
    /// page 2 is the one shown.
    /// </summary>
    private static SObject StoryData(int page)
    {
        SObject data = new SObject();
        data.Add<LevelSelectMode>("Mode", LevelSelectMode.Default);
        data.AddInt("Page", page);
        return data;
    }

    /// <summary>
    /// Private mode with no page entry is what the workshop screen is given.
    /// </summary>
    private static SObject WorkshopData()
    {
        SObject data = new SObject();
        data.Add<LevelSelectMode>("Mode", LevelSelectMode.Private);
        return data;
    }

    private static string Text(Component owner, string field)
    {
        // The field is the name of a child object; if no child has that name, Find returns null
        // and this line throws.
        return owner.transform.Find(field).GetComponent<TextMeshProUGUI>().text;
    }

    // A perfect solve is saved as the level screen saves it.
    private static void Perfect(LevelInfo level)
    {
        SaveLoadManager.Instance.SetScoreFor(level.GetScoreGUID(), level.MoveCount);
        SaveLoadManager.Instance.SaveLevelComplete(level.Type);
    }

    [Fact]
    public void RequestedScreenGetsItsDataAndBackReturnsToTheScreenBefore()
    {
        Launch();
        SObject data = StoryData(2);

        StoryScreen story = Open<StoryScreen>(data);

        // Same checks that the screen keeps the exact object passed in, not an equal copy.
        Assert.Same(data, story.ScreenData);
        Assert.Equal(2, story.GetComponentInChildren<PagesLayout>().GetCurrentPage());
        Assert.True(UnityEngine.Object.FindObjectOfType<MainMenuHorizontalScreen>() == null);

        Open<WorkshopScreen>(WorkshopData());
        Host.Frames(1);
        // Unity's == treats a destroyed object as null, so this asserts the story screen was
        // destroyed when the workshop opened.
        Assert.True(story == null);

        Menus.RequestBack();
        Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectOfType<StoryScreen>() != null && !Menus.Transitioning(), 10f));
        Assert.True(UnityEngine.Object.FindObjectOfType<WorkshopScreen>() == null);

        Menus.RequestBack();
        Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectOfType<MainMenuHorizontalScreen>() != null && !Menus.Transitioning(), 10f));
        // After two backs the history is empty, so there is no previous screen type.
        Assert.Null(Menus.PreviousSceneType());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void OverlaysShowHighestPriorityFirstAndBlockInputUntilDismissed()
    {
        Launch();
        OverlayManager overlays = SingletonPrefab<OverlayManager>.Instance;
        List<string> pressed = new List<string>();
        // Joins the titles of every generic popup present, so "" means none is up and two popups
        // at once would show as a comma-separated pair.
        Func<string> showing = () => string.Join(",", UnityEngine.Object.FindObjectsOfType<KamiPopupGeneric>().Select(p => Text(p, "_titleText")));

        overlays.QueueOverlay(new OverlayInfo("First", "", new[] { "One" }, i => pressed.Add("First")));
        overlays.QueueOverlay(new OverlayInfo("Second", "", new[] { "Two" }, i => pressed.Add("Second")));
        // The max-priority popup is shown ahead of the two already queued; those then follow in
        // queue order, First before Second.
        overlays.ShowMaxPriorityPopup(new OverlayInfo("Urgent", "", new[] { "Three" }, i => pressed.Add("Urgent")));
        Host.Frames(2);

        Assert.Equal("Urgent", showing());
        Assert.False(InputManager.Instance.InputAllowed(InputType.UI));

        Host.Tap("Button Three");
        Host.Run(1f);
        Assert.Equal("First", showing());
        // UI and Game input are checked on alternate popups; both stay blocked while any popup is
        // up.
        Assert.False(InputManager.Instance.InputAllowed(InputType.Game));

        Host.Tap("Button One");
        Host.Run(1f);
        Assert.Equal("Second", showing());
        Assert.False(InputManager.Instance.InputAllowed(InputType.UI));

        Host.Tap("Button Two");
        Host.Run(1f);
        Assert.Equal("", showing());
        Assert.True(InputManager.Instance.InputAllowed(InputType.UI));
        // The callbacks ran in the order the popups were dismissed.
        Assert.Equal(new[] { "Urgent", "First", "Second" }, pressed);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void StoryPageStaysLockedUntilEnoughEarlierPuzzlesArePerfect()
    {
        Launch();
        Assert.False(SaveLoadManager.Instance.IsFullGameUnlocked());
        int required = ScoreConfig.GetRequiredScoreForPageIndex(1);
        StoryScreen story = Open<StoryScreen>(StoryData(1));
        PageView page = story.GetComponentInChildren<PagesLayout>().GetCurrentPageView();
        // Single also asserts that the page carries exactly one lock overlay.
        Transform lockOverlay = page.GetComponentsInChildren<Transform>().Single(t => t.name == "PageLockedOverlay(Clone)");

        Assert.Equal("0/" + required, lockOverlay.GetComponentInChildren<TextMeshProUGUI>().text);
        Host.Tap(page.GetComponentInChildren<LevelSelectButton>().gameObject);
        Host.Run(1f);
        // A tap on a locked page's button leaves IsLevelUp false; the same tap after unlocking
        // sets it.
        Assert.False(story.IsLevelUp);

        LevelListID storyList = new LevelListID(LevelType.Story);
        // Perfects the first `required` story levels, which is the score the lock asks for.
        foreach (LevelInfo level in SaveLoadManager.Instance.GetLevels(storyList, 0, required))
        {
            Perfect(level);
        }
        // Going to the workshop and back rebuilds the story screen, so it reads the updated
        // progress.
        Open<WorkshopScreen>(WorkshopData());
        story = Open<StoryScreen>(StoryData(1));
        page = story.GetComponentInChildren<PagesLayout>().GetCurrentPageView();
        Assert.DoesNotContain(page.GetComponentsInChildren<Transform>(), t => t.name == "PageLockedOverlay(Clone)");
        Host.Tap(page.GetComponentInChildren<LevelSelectButton>().gameObject);
        Host.Run(1f);
        Assert.True(story.IsLevelUp);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void SettingsToggleIsKeptAfterARestart()
    {
        Launch();
        Host.Tap("_settingsButton");
        Host.Run(1f);
        Host.Tap("_colourBlindToggle");
        Host.Frames(2);
        // A press on the volume slider's middle sets it at half.
        Host.Tap("_volumeSlider");
        Host.Frames(2);
        Host.Tap(UnityEngine.Object.FindObjectOfType<SettingsMenu>().transform.Find("_backButton").gameObject);
        Host.Run(1f);

        Host.Quit();
        Host.Reset();
        // Keeping the same data path means the settings saved before quitting are there on
        // relaunch.
        Host.DataPath = DataPath;
        Launch();
        Host.Tap("_settingsButton");
        Host.Run(1f);

        Assert.True(Host.Find("_colourBlindToggle").GetComponent<LandeTor.Toggle>().GetState());
        // Only the tapped toggle changes; the low-power toggle keeps its default of off.
        Assert.False(Host.Find("_lowPowerToggle").GetComponent<LandeTor.Toggle>().GetState());
        Assert.True(SaveLoadManager.Instance.GetColourBlindMode());
        // The saved volume is in effect from the start, before the slider is touched.
        Assert.Equal(0.5f, AudioListener.volume);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void StatsMenuCountsPerfectStoryPuzzles()
    {
        Launch();
        LevelInfo[] levels = SaveLoadManager.Instance.GetLevels(new LevelListID(LevelType.Story), 0, 3);
        Perfect(levels[0]);
        // Levels 0 and 2 are perfected, so two perfects are expected whatever the list's order.
        Perfect(levels[2]);
        int total = SaveLoadManager.Instance.GetTotal(new LevelListID(LevelType.Story));

        // The stats menu stands over the home screen; opening it reads the saved progress.
        StatsMenu stats = new GameObject("StatsMenu").AddComponent<StatsMenu>();
        stats.InitialiseValues();
        stats.FadeIn();
        Host.Run(0.5f);

        Assert.Equal("2", Text(stats, "_storyPerfects"));
        // The percentage is the floor of perfects × 100 / total; with 18 story levels, 200 / 18 ≈
        // 11.1 shows as "11%".
        Assert.Equal(Mathf.FloorToInt(200f / total) + "%", Text(stats, "_storyPercentage"));
        Assert.Equal("0", Text(stats, "_dailyChallengePerfects"));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void RankStickerIsShownWhenARankIsGained()
    {
        Launch();
        // One online puzzle perfect earns the first explore rank, presented when the menu
        // reaches its explore page.
        SaveLoadManager.Instance.SaveLevelComplete(LevelType.OnlineLatest);
        // The scrollbar marker at sibling index 4 is the one for the explore page.
        PageScrollbarMarker explore = UnityEngine.Object.FindObjectsOfType<PageScrollbarMarker>().Single(m => m.transform.GetSiblingIndex() == 4);
        Host.Tap(explore.gameObject);
        Host.Run(1f);

        KamiPopupRankGet popup = UnityEngine.Object.FindObjectOfType<KamiPopupRankGet>();
        Assert.True(popup != null);
        Assert.Equal("Tinkerer", Text(popup, "_titleText"));
        Assert.True(UnityEngine.Object.FindObjectOfType<RankWinSticker>() != null);
        // The popup title and the saved highest explore rank must both belong to the first explore
        // rank.
        Assert.Equal("rank_explore_1", SaveLoadManager.Instance.GetHighestExploreRank().Value.ID);

        // The sticker flies on to the rank screen, where it takes its place.
        Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectOfType<RankScreen>() != null && !Menus.Transitioning(), 10f));
        Assert.Empty(Host.Exceptions);
    }
}
