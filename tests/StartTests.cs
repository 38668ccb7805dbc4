using System.Collections.Generic;
using System.Reflection;
using LandeTor;
using SaveGame;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

public class StartTests : GameTest
{
    readonly List<string> _errors = new List<string>();

    // A fresh launch, with its error log watched.
    public StartTests()
    {
        Application.logMessageReceived += (message, stack, type) =>
        {
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert) _errors.Add(message);
        };
    }

    static MenuManager Menus
    {
        get { return AbstractSingleton<MenuManager>.Instance; }
    }

    // The player's start: the first scene, the preloader through loading and the intro, and the main menu.
    void Start()
    {
        FirstScene.Load();
        Assert.True(Host.RunUntil(() => Object.FindObjectOfType<Preloader>() == null, 30f));
        Host.Run(1f);
    }

    [Fact]
    public void ThePreloaderHandsOverToTheMainMenu()
    {
        Start();

        MainMenuHorizontalScreen menu = Object.FindObjectOfType<MainMenuHorizontalScreen>();
        Assert.NotNull(menu);
        Assert.True(menu.IsShown);
        Assert.False(menu.IsInputBlocked());
        Assert.Empty(Host.Exceptions);
        Assert.Empty(_errors);
    }

    // Going home from a screen loads the main menu's scene again: the menu comes back whole, and the
    // preloader in it, finding the game loaded, leaves at once, as do the sign-in services, kept
    // once however often the menu comes back.
    [Fact]
    public void HomeFromTheStoryPagesBringsTheMainMenuBack()
    {
        Start();
        foreach (int visit in new[] { 1, 2 })
        {
            OpenFromMenu<StoryScreen>(1, "ButtonStoryParent");
            Host.Tap(Object.FindObjectOfType<StoryScreen>().transform.Find("_homeButton").gameObject);
            Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectOfType<MainMenuHorizontalScreen>() != null && !Menus.Transitioning(), 5f));
            Host.Run(1f);
        }

        Assert.Null(Object.FindObjectOfType<Preloader>());
        Assert.Null(Object.FindObjectOfType<StoryScreen>());
        Assert.NotNull(Object.FindObjectOfType<UserLevelStats>());
        Assert.Single(Object.FindObjectsOfType<GameObject>(), go => go.name == "AuthServicesManager");
        Assert.Empty(Host.Exceptions);
        Assert.Empty(_errors);
    }

    // The synced save is loaded before the main menu shows its progress, so a restart shows the story
    // puzzles already done.
    [Fact]
    public void AfterARestartTheMainMenuShowsTheSavedProgress()
    {
        Start();
        SaveLoadManager save = AbstractSingleton<SaveLoadManager>.Instance;
        LevelInfo first = save.GetLevels(new LevelListID(LevelType.Story), 0, 1)[0];
        save.SetScoreFor(first.GetScoreGUID(), first.MoveCount);
        save.SaveLevelComplete(first.Type);
        Host.Run(1f);

        Host.Quit();
        Host.Reset();
        Host.DataPath = DataPath;
        NewProcess();
        Start();

        StoryProgressStats story = Object.FindObjectOfType<StoryProgressStats>();
        Assert.Equal("1/18", story.transform.Find("_levelsText").GetComponent<TMPro.TextMeshProUGUI>().text);
        Assert.Empty(Host.Exceptions);
    }
}
