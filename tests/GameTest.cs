using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AuthServices;
using KamiSaving;
using LandeTor;
using SaveGame;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty engine with a data folder of its own, as a new process.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string DataPath;

    protected GameTest()
    {
        DataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Host.Reset();
        Host.DataPath = DataPath;
        NewProcess();
    }

    /// <summary>
    /// A new process holds none of the game's static state: the intro has not played, the store is
    /// not connected, no save is held in memory and the menu starts on its first page.
    /// </summary>
    protected static void NewProcess()
    {
        const BindingFlags statics = BindingFlags.NonPublic | BindingFlags.Static;
        Preloader.EVER_LOADED = false;
        typeof(BaseSaveGameManager<KamiSaveState>).GetField("_state", statics).SetValue(null, null);
        typeof(Purchaser).GetField("m_StoreController", statics).SetValue(null, null);
        typeof(Purchaser).GetField("m_StoreExtensionProvider", statics).SetValue(null, null);
        typeof(ScreenshotUtils).GetField("_persistentDataPath", statics).SetValue(null, null);
        typeof(MainMenuHorizontalScreen).GetField("_lastPage", statics).SetValue(null, 0);
        typeof(DailyChallengeScreen).GetField("CURRENT_INDEX", statics).SetValue(null, 0);
    }

    /// <summary>The game from its first scene, until the preloader has handed over to the main menu.</summary>
    protected static void LaunchToMenu()
    {
        FirstScene.Load();
        Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectOfType<Preloader>() == null, 60f));
        Host.Run(1f);
    }

    /// <summary>
    /// The main menu's page (its scrollbar's marker scrolls there) and the mode button on it, until
    /// the mode's screen shows.
    /// </summary>
    protected static void OpenFromMenu<T>(int page, string button) where T : AbstractScreen
    {
        MenuManager menus = AbstractSingleton<MenuManager>.Instance;
        Host.Tap(Host.Find("Markers").transform.GetChild(page).gameObject);
        Host.Run(2f);
        Host.Tap(button);
        Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectOfType<T>() != null && !menus.Transitioning(), 10f));
        Host.Run(1f);
    }

    /// <summary>The story's page that the story screen's marker scrolls to.</summary>
    protected static void StoryPage(int page)
    {
        Host.Tap(UnityEngine.Object.FindObjectOfType<StoryScreen>().GetComponentsInChildren<PageScrollbarMarker>()[page].gameObject);
        Host.Run(2f);
    }

    /// <summary>The story's third page is locked without the full game: its unlock button offers it,
    /// and the popup's buy button asks the store.</summary>
    protected static void BuyOnTheLockedPage()
    {
        StoryPage(2);
        Host.Tap("UnlockButton");
        Host.Run(1f);
        Host.Tap(UnityEngine.Object.FindObjectOfType<UnlockFullGamePopup>().GetComponentsInChildren<KamiPopupGenericButton>().First(b => b.Index == 0).gameObject);
        Host.Run(1f);
    }

    /// <summary>
    /// The builder from the main menu: it opens once two story pages are done, with the full game,
    /// which only the store's purchase unlocks (the test's own call makes the store pay).
    /// </summary>
    protected static void OpenBuilder()
    {
        SaveLoadManager save = AbstractSingleton<SaveLoadManager>.Instance;
        foreach (LevelInfo level in save.GetLevels(new LevelListID(LevelType.Story), 0, 12))
        {
            save.SetScoreFor(level.GetScoreGUID(), level.MoveCount);
        }
        StandInStore.Pays = true;
        OpenFromMenu<StoryScreen>(1, "ButtonStoryParent");
        BuyOnTheLockedPage();
        Assert.True(save.IsFullGameUnlocked());
        MenuManager menus = AbstractSingleton<MenuManager>.Instance;
        Host.Tap(UnityEngine.Object.FindObjectOfType<StoryScreen>().transform.Find("_homeButton").gameObject);
        Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectOfType<MainMenuHorizontalScreen>() != null && !menus.Transitioning(), 5f));
        Host.Run(1f);
        OpenFromMenu<WorkshopScreen>(4, "ButtonWorkshopParent");
    }

    /// <summary>The puzzle opened by its button on the level list's page shown.</summary>
    protected static LevelScreen OpenPuzzle(LevelInfo level)
    {
        Host.Tap(UnityEngine.Object.FindObjectsOfType<LevelSelectButton>().First(b => b.LevelInfo != null && b.LevelInfo.GUID == level.GUID).gameObject);
        return Playing();
    }

    /// <summary>The level screen once the puzzle just opened is up.</summary>
    protected static LevelScreen Playing()
    {
        LevelScreen screen = UnityEngine.Object.FindObjectOfType<LevelScreen>();
        Assert.True(Host.RunUntil(() => screen.State == LevelScreen.LevelScreenState.Playing, 5f));
        Host.Run(1f);
        return screen;
    }

    /// <summary>
    /// The first story puzzle's one move, on it or a copy of it, as in the README's walk-through: its
    /// colour, then its tile, and the puzzle completes.
    /// </summary>
    protected static void PlayTheOneMove()
    {
        Playing();
        Host.Tap("ColorSlot(Clone)");
        Host.Run(2f);
        Host.TouchAt(360f, 614f);
        Host.Run(5f);
    }

    public virtual void Dispose()
    {
        Host.Reset();
        // The store and the platform's accounts outlive a device's restart, but not the test.
        StandInStore.Reset();
        ServiceGooglePlay.SignInAllowed = false;
        typeof(ServiceGooglePlay).GetField("_cloudSave", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        ((IDictionary<string, ManagerAchievement>)typeof(ServiceGooglePlay).GetField("_platformAchievements", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        NewProcess();
        try
        {
            Directory.Delete(DataPath, true);
        }
        catch (IOException)
        {
        }
    }
}
