using System.IO;
using System.Linq;
using System.Reflection;
using FyberPlugin;
using KamiSaving;
using LandeTor;
using Parse;
using SaveGame;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Vuforia;
using Xunit;

/// <summary>
/// The services around the puzzles as the game calls them: the store through Purchaser, ads
/// through AdvertManager, share links through ShareLinkManager, reminders, kiosk mode, analytics,
/// screenshots through Photobooth, and AR. The stand-ins record what was asked of them; the store
/// answers unpaid unless a test's own call makes it pay.
/// </summary>
public class ServiceTests : GameTest
{
    static readonly LevelListID Story = new LevelListID(LevelType.Story);

    public override void Dispose()
    {
        Fyber.Reset();
        Branch.Reset();
        LocalNotification.Reset();
        Analytics.Events.Clear();
        Host.Platform = RuntimePlatform.Android;
        base.Dispose();
    }

    #region The game, the device and the player

    static SaveLoadManager Save
    {
        get { return AbstractSingleton<SaveLoadManager>.Instance; }
    }

    static MenuManager Menus
    {
        get { return AbstractSingleton<MenuManager>.Instance; }
    }

    // The app starts in a new process (nothing of an earlier run held in memory) and runs until the
    // preloader has handed over to the main menu.
    static void Launch()
    {
        Start();
        Assert.True(Host.RunUntil(() => Object.FindObjectOfType<Preloader>() == null, 60f));
    }

    static void Start()
    {
        NewProcess();
        FirstScene.Load();
    }

    // The player leaves the app and opens it again on the same device.
    void Relaunch()
    {
        Host.Pause(true);
        Host.Quit();
        Host.Reset();
        Host.DataPath = DataPath;
        Launch();
    }

    // The app is deleted and installed again: its data are gone; the store still knows what was bought.
    void Reinstall()
    {
        Host.Quit();
        Host.Reset();
        Host.DataPath = Path.Combine(DataPath, "reinstalled");
        Launch();
    }

    static void TapButton<T>(int index) where T : Component
    {
        T popup = Object.FindObjectOfType<T>();
        Assert.True(popup != null, typeof(T).Name + " is not up");
        Host.Tap(popup.GetComponentsInChildren<KamiPopupGenericButton>().First(b => b.Index == index).gameObject);
        Host.Run(1f);
    }

    // The title of the generic popup up, null when none is.
    static string PopupTitle()
    {
        KamiPopupGeneric popup = Object.FindObjectOfType<KamiPopupGeneric>();
        return popup == null ? null : popup.transform.Find("_titleText").GetComponent<TextMeshProUGUI>().text;
    }

    static LevelInfo[] StoryLevels(int first, int count)
    {
        LevelInfo[] levels = Save.GetLevels(Story, first, count);
        Host.Step();
        return levels;
    }

    // Every puzzle of the first story page completed in the fewest moves, as the level screen saves it.
    static void CompleteFirstStoryPage()
    {
        foreach (LevelInfo level in StoryLevels(0, 6))
        {
            Save.SetScoreFor(level.GetScoreGUID(), level.MoveCount);
        }
    }

    // The server's settings: the test group the player is put in, with the ads it is shown.
    static void ServerSettings(bool hintVideos, bool interstitials)
    {
        ParseObject config = new ParseObject("Config");
        config["hintsAd3"] = hintVideos;
        config["otherAd"] = interstitials;
        // A video for a hint is offered at once, not an hour after the game first asked.
        config["hintsAdDelay"] = 0;
        config.SaveAsync().Wait();
    }

    #endregion

    #region Purchases

    // The story pages, and the full game bought on the locked one.
    static bool BuyFullGame()
    {
        OpenFromMenu<StoryScreen>(1, "ButtonStoryParent");
        BuyOnTheLockedPage();
        return Save.IsFullGameUnlocked() && Host.Find("UnlockButton") == null;
    }

    // Three hints bought in the third story puzzle (the first two teach the moves), from the story
    // pages: a hint taken, and the hints popup's packs.
    static void BuyThreeHints()
    {
        StoryPage(0);
        StoryPuzzle(2);
        Host.Tap("TipsButton");
        Host.Run(1f);
        Host.Tap("Button 1");
        Host.Run(2f);
        Host.Tap("TipsButton");
        Host.Run(1f);
        Host.Tap(Object.FindObjectOfType<HintsPopup>().transform.Find("_creditsButton").gameObject);
        Host.Run(1f);
        Host.Tap(Host.Find("Tier2").transform.GetChild(0).gameObject);
        Host.Run(1f);
    }

    [Fact]
    public void UnpaidStoreLeavesTheFullGameLockedAndTheHintsAsTheyWere()
    {
        Launch();
        int credits = Save.GetCredits();

        Assert.False(BuyFullGame());
        UnlockFullGamePopup popup = Object.FindObjectOfType<UnlockFullGamePopup>();
        Assert.True(popup != null);
        Assert.Equal("_HINT_PURCHASEERROR", popup.transform.Find("_messageText").GetComponent<TextMeshProUGUI>().text);
        TapButton<UnlockFullGamePopup>(1);
        BuyThreeHints();

        Assert.Equal(new[] { IAPConfig.UNLOCK_FULL_GAME.ID, IAPConfig.THREE_HINTS.ID }, StandInStore.PurchaseRequests);
        Assert.False(Save.IsFullGameUnlocked());
        // The hint taken before the packs were offered.
        Assert.Equal(credits - 1, Save.GetCredits());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void PaidPurchaseUnlocksAndARestoreAfterReinstallingBringsItBack()
    {
        Host.Platform = RuntimePlatform.IPhonePlayer;
        StandInStore.Pays = true;
        Launch();
        int credits = Save.GetCredits();

        Assert.True(BuyFullGame());
        BuyThreeHints();
        Assert.True(Save.IsFullGameUnlocked());
        Assert.Equal(credits - 1 + 3, Save.GetCredits());
        Assert.True(Object.FindObjectOfType<UnlockFullGamePopup>() == null);

        Reinstall();
        Assert.False(Save.IsFullGameUnlocked());
        Host.Tap("_settingsButton");
        Host.Run(2f);
        Host.Tap("_restoreButton");
        Host.Run(6f);

        Assert.Equal(1, StandInStore.RestoreRequests);
        Assert.True(Save.IsFullGameUnlocked());
        // Hints are used up as they are bought: a restore does not give them again.
        Assert.Equal(credits, Save.GetCredits());
        Assert.Empty(Host.Exceptions);
    }

    #endregion

    #region Ads

    [Fact]
    public void AResetOffersAVideoForAHint()
    {
        ServerSettings(true, false);
        Launch();
        // The starting hints used but one, the last of them on the third puzzle: reward videos are
        // for players short of hints who have taken one.
        Save.RemoveCredits(1);
        OpenFromMenu<StoryScreen>(1, "ButtonStoryParent");
        StoryPuzzle(2);
        Host.Tap("TipsButton");
        Host.Run(1f);
        Host.Tap("Button 1");
        Host.Run(2f);
        LeavePuzzle();
        StoryPuzzle(5);

        // A video skipped gives no hint; on the next visit (one offer a visit), one watched shows it.
        Fyber.VideosWatchedToEnd = false;
        WatchOfferedVideo();
        Assert.Equal("_POPT_VIDCLOSED", PopupTitle());
        TapButton<KamiPopupGeneric>(0);
        Assert.Empty(Object.FindObjectsOfType<KamiHints.HintTarget>());
        LeavePuzzle();
        StoryPuzzle(5);
        Fyber.VideosWatchedToEnd = true;
        WatchOfferedVideo();

        Assert.Equal(new[] { AdFormat.REWARDED_VIDEO, AdFormat.REWARDED_VIDEO }, Fyber.ShownAds);
        Assert.NotEmpty(Object.FindObjectsOfType<KamiHints.HintTarget>());
        Assert.Equal(1, Save.GetCredits());
        Assert.Empty(Host.Exceptions);
    }

    // The puzzle reset until a video for a hint is offered (the server's setting asks for a few
    // resets first), and the offer taken.
    static void WatchOfferedVideo()
    {
        for (int i = 0; i < 10 && Object.FindObjectOfType<MiniAdPopup>() == null; i++)
        {
            Host.Tap("RestartButton");
            Host.Run(2f);
        }
        TapButton<MiniAdPopup>(0);
        Host.Run(1f);
    }

    // The level screen's home button, back to the level list.
    static void LeavePuzzle()
    {
        Host.Tap(Object.FindObjectOfType<LevelScreen>().GetComponentInChildren<LevelScreenButtonManager>().Standard._homeButton.gameObject);
        Host.Run(3f);
    }

    // A story puzzle of the page shown, opened by its button.
    static void StoryPuzzle(int index)
    {
        OpenPuzzle(StoryLevels(index, 1)[0]);
    }

    // The main menu's remove-ads button offers the hint packs: any purchase turns the ads off.
    [Fact]
    public void BuyingHintsRemovesAds()
    {
        Host.Platform = RuntimePlatform.IPhonePlayer;
        ServerSettings(false, true);
        Launch();
        Save.RemoveCredits(2);
        CompleteFirstStoryPage();
        AdvertManager adverts = AdvertManager.Instance;

        // A puzzle played to its end: as it lands on its button, its level list shows an ad.
        OpenFromMenu<StoryScreen>(1, "ButtonStoryParent");
        StoryPage(0);
        StoryPuzzle(0);
        PlayTheOneMove();
        Assert.True(Host.RunUntil(() => PopupTitle() != null, 5f));
        Assert.Equal("_ADPOP_FIRST_T", PopupTitle());
        TapButton<KamiPopupGeneric>(0);

        StandInStore.Pays = true;
        // Once an ad was shown, the main menu offers to remove them: its button offers the hint packs.
        Host.Tap(Object.FindObjectOfType<StoryScreen>().transform.Find("_homeButton").gameObject);
        Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectOfType<MainMenuHorizontalScreen>() != null && !Menus.Transitioning(), 5f));
        Host.Run(1f);
        Host.Tap("_removeAdsButton");
        Host.Run(1f);
        Host.Tap(Host.Find("Tier2").transform.GetChild(0).gameObject);
        Host.Run(1f);
        Assert.Equal(new[] { IAPConfig.THREE_HINTS.ID }, StandInStore.PurchaseRequests);
        // Spent again, so only the purchase keeps the ads off, not hints held.
        Save.RemoveCredits(3);
        adverts.RequestInterstitial();
        Assert.False(adverts.ShowInterstitial());
        Assert.Equal(new[] { AdFormat.INTERSTITIAL }, Fyber.ShownAds);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void APlayerHoldingSpareHintsIsShownNoAdsAndInterstitialsStayOffAfter()
    {
        ServerSettings(true, true);
        Launch();
        CompleteFirstStoryPage();
        AdvertManager adverts = AdvertManager.Instance;

        adverts.RequestRewardVideo();
        adverts.RequestInterstitial();
        Assert.False(adverts.ActuallyHasRewardVideoToShow());
        Assert.False(adverts.ShowInterstitial());

        // Down to one hint the videos come; the interstitials were turned off for good.
        Save.RemoveCredits(2);
        adverts.RequestRewardVideo();
        adverts.RequestInterstitial();
        Assert.True(adverts.ActuallyHasRewardVideoToShow());
        Assert.False(adverts.ShowInterstitial());
        Assert.Empty(Fyber.ShownAds);
        Assert.Empty(Host.Exceptions);
    }

    #endregion

    #region Share links

    // Another player has published a puzzle (the first story puzzle's tiles) from their account, and
    // it is today's daily challenge.
    static string DailyByAnotherPlayer()
    {
        LevelInfo story = StoryLevels(0, 1)[0];
        ParseUser author = new ParseUser { Username = "author", Password = "secret1" };
        author.SignUpAsync().Wait();
        story.UserGUID = author.ObjectId;
        ParseObject level = new ParseObject("Level");
        level["Data"] = LevelEncoder.Encode(story);
        level["createdBy"] = author;
        level["Moves"] = story.MoveCount;
        level["DailyChallengeDay"] = SingletonPrefab<OnlineManager>.Instance.CurrentDailyDay;
        level.SaveAsync().Wait();
        ParseUser.LogOutAsync().Wait();
        return level.ObjectId;
    }

    [Fact]
    public void ShareLinkMadeForTheDailyPuzzleOpensThatPuzzle()
    {
        Host.Platform = RuntimePlatform.IPhonePlayer;
        Launch();
        string guid = DailyByAnotherPlayer();

        // The daily challenge's share button.
        OpenFromMenu<DailyChallengeScreen>(3, "ButtonDailyChallengeParent");
        Host.Run(1f);
        Host.Tap("_shareButton");
        Assert.True(Host.RunUntil(() => Branch.SharedLinks.Count > 0, 10f));
        // The waiting popup went once the share sheet had the link.
        Host.Run(1f);
        Assert.True(Object.FindObjectOfType<CylevoPopupWaiting>() == null);
        string link = Branch.SharedLinks.Single().Key;

        Branch.OpenLink(link);
        Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectOfType<UserLevelsScreen>() != null && !Menus.Transitioning(), 5f));
        Host.Run(2f);

        LevelInfo shown = Object.FindObjectOfType<UserLevelsScreen>().LevelInFocus;
        Assert.NotNull(shown);
        Assert.Equal(guid, shown.GUID);
        Assert.Empty(Host.Exceptions);
    }

    #endregion

    #region Notifications, kiosk, analytics

    [Fact]
    public void RemindersAreScheduledOnceTheDailyNoteIsTakenAndEachLaunchReplacesThem()
    {
        Launch();
        DailyByAnotherPlayer();
        // A daily perfected before, with the rank it gave.
        Save.SaveLevelComplete(LevelType.DailyChallenge);
        Save.SetHasRank(Save.GetRankList(RankPage.Daily).RankEntries[0]);
        Assert.Empty(LocalNotification.Pending);
        // Today's played to its end: as it lands with no new rank, the daily challenge asks once
        // whether to remind the player; the answer is yes.
        OpenFromMenu<DailyChallengeScreen>(3, "ButtonDailyChallengeParent");
        Host.Run(1f);
        Host.Tap("Day 1");
        PlayTheOneMove();
        Assert.True(Host.RunUntil(() => PopupTitle() != null, 5f));
        Assert.Equal("_NOTI_DAY_ASK_TITLE", PopupTitle());
        TapButton<KamiPopupGeneric>(1);
        Assert.Equal(new long[] { 47, 119, 671 }, LocalNotification.Pending.Values.OrderBy(n => n.Id).Select(n => n.DelayMs / 3600000));

        int cancelled = LocalNotification.Cancelled.Count;
        Relaunch();

        Assert.Equal(new[] { 1, 2, 3 }, LocalNotification.Cancelled.Skip(cancelled));
        Assert.Equal(new[] { 1, 2, 3 }, LocalNotification.Pending.Keys.OrderBy(id => id));
        Assert.Empty(Host.Exceptions);
    }

    // Kiosk mode is entered only by its code, which also unlocks the puzzles and the builder; the
    // code is not typed, so this is the kiosk as every other player's game starts it.
    [Fact]
    public void WithoutKioskModeAnIdleGameIsNotRestarted()
    {
        Launch();
        CompleteFirstStoryPage();
        AbstractSingleton<KioskManager>.Instance.StartTimer();

        Host.TouchAt(100f, 100f);
        Host.Run(90f);
        Host.Focus(false);
        Host.Run(1f);

        Assert.Null(PopupTitle());
        Assert.NotNull(Object.FindObjectOfType<MainMenuHorizontalScreen>());
        Assert.True(Save.GetStoryPageComplete(1));
        Assert.True(Save.HasPlayedBefore());
        Assert.Empty(Host.Exceptions);
    }

    // The README's walk-through: the story pages, and the first puzzle played with its one move.
    [Fact]
    public void ACompletedPuzzleReachesAnalytics()
    {
        Launch();
        OpenFromMenu<StoryScreen>(1, "ButtonStoryParent");
        Host.Tap("_levelPrefab(Clone)");
        PlayTheOneMove();

        Analytics.RecordedEvent complete = Assert.Single(Analytics.Events, e => e.Name == "6_Lvl_Complete");
        Assert.Equal("L 1", complete.Data["Level"]);
        Assert.Equal("Story", complete.Data["LevelType"]);
        Assert.Contains(Analytics.Events, e => e.Name == "6_Lvl_Complete_First");

        // The page's second puzzle is level 2, started for the first time by its first move.
        Assert.True(Host.RunUntil(() => Object.FindObjectOfType<LevelScreen>().State == LevelScreen.LevelScreenState.Disabled, 10f));
        StoryPuzzle(1);
        LevelInfo second = StoryLevels(1, 1)[0];
        Host.Tap(Object.FindObjectsOfType<ColorSlot>().First(s => s.ColorIndex == second.Moves[0].Color).gameObject);
        Host.TouchAt(360f, 614f);
        Host.Run(2f);
        Assert.Equal(new object[] { "L 1", "L 2" }, Analytics.Events.Where(e => e.Name == "6_Lvl_Started_First").Select(e => e.Data["Level"]));
        Assert.Empty(Host.Exceptions);
    }

    #endregion

    #region Screenshots

    [Fact]
    public void EachStoryScreenshotAskedForAtTheStartReachesItsHolder()
    {
        Start();
        // The preloader asks for each story puzzle's picture, with a holder of its own, as it loads.
        PreloadScreenshot[] holders = null;
        Assert.True(Host.RunUntil(() => (holders = Object.FindObjectsOfType<PreloadScreenshot>()).Length == Save.GetTotal(Story) && holders.All(holder => holder.Done), 30f));

        Assert.All(holders, holder => Assert.NotNull(Screenshot.GetScreenshot(holder.MyLevelInfo.GUID, ScreenshotType.Story)));
        Assert.Empty(Host.Exceptions);
    }

    // On the next launch the pictures are on disk: the buttons of each page shown are served from
    // there, a page after another.
    [Fact]
    public void ScreenshotsStoredOnDiskReachTheirHoldersOnTheNextLaunch()
    {
        Launch();
        Relaunch();
        Assert.Empty(Object.FindObjectsOfType<PreloadScreenshot>());
        GameObject buttons = new GameObject("Buttons");
        Screenshotting requester = buttons.AddComponent<Screenshotting>();

        foreach (int page in new[] { 0, 1 })
        {
            PreloadScreenshot[] holders = StoryLevels(page * 6, 6).Select(level =>
            {
                PreloadScreenshot holder = buttons.AddComponent<PreloadScreenshot>();
                holder.MyLevelInfo = level;
                Photobooth.Instance.GenerateScreenshot(requester, holder, ScreenshotType.Story);
                return holder;
            }).ToArray();
            Host.Frames(3);

            Assert.All(holders, holder => Assert.True(holder.Done));
        }
        Assert.Empty(Host.Exceptions);
    }

    #endregion

    #region AR

    [Fact]
    public void APuzzleSeenByTheARCameraOpensForPlayAndQuittingReturnsToTheMenu()
    {
        Launch();
        LevelInfo printed = StoryLevels(1, 1)[0];
        // The settings' AR button.
        Host.Tap("_settingsButton");
        Host.Run(1f);
        Host.Tap("_arButton");
        Assert.True(Host.RunUntil(() => Object.FindObjectOfType<ARPuzzleManager>() != null, 5f));
        Assert.Equal(ARPuzzleManager.SCENE_AR, SceneManager.GetActiveScene().name);

        // The camera finds the printed puzzle's image target, then another's in its place.
        TrackableBehaviour.See(printed.GUID);
        LevelScreen screen = null;
        Assert.True(Host.RunUntil(() => (screen = Object.FindObjectOfType<LevelScreen>()) != null && screen.State == LevelScreen.LevelScreenState.Playing, 5f));
        Assert.Equal(printed.Tiles.Count, screen.GetComponentInChildren<LevelDirector>().GetTileInfoList().Count);
        Assert.Equal(1, PlayerPrefs.GetInt(ARPuzzleManager.FOUND_KEY + printed.GUID));
        LevelInfo next = StoryLevels(2, 1)[0];
        TrackableBehaviour.See(next.GUID);
        Assert.True(Host.RunUntil(() => PlayerPrefs.GetInt(ARPuzzleManager.FOUND_KEY + next.GUID) == 1 && screen.State == LevelScreen.LevelScreenState.Playing, 5f));
        Assert.True(new System.Collections.Generic.HashSet<TileInfo>(next.Tiles).SetEquals(screen.GetComponentInChildren<LevelDirector>().GetTileInfoList()));

        // The device's back key leaves AR.
        Host.Key(KeyCode.Escape);
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == FirstScene.Name && Object.FindObjectOfType<MainMenuHorizontalScreen>() != null && !Menus.Transitioning(), 5f));
        Assert.True(Object.FindObjectOfType<ARPuzzleManager>() == null);
        Assert.Empty(Host.Exceptions);
    }

    #endregion
}
