using System.Collections.Generic;
using System.Linq;
using KamiHints;
using KamiModel;
using LandeTor;
using SaveGame;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Puzzles played on the level screen, as the level lists open them: moves, completion, reset,
/// hints, the builder, level codes and the tutorial's first steps.
/// </summary>
public class PuzzleTests : GameTest
{
    static readonly LevelListID Story = new LevelListID(LevelType.Story);
    static readonly LevelListID Workshop = new LevelListID(LevelType.LocalWorkshop);

    LevelScreen _screen;
    LevelDirector _director;

    #region The game, the level screen and the player's hands

    // The game as the player starts it, and the level screen its level lists open puzzles on.
    void StartGame()
    {
        // The preloader warms up the screens (each with its level screen) and is gone once the menu shows.
        LaunchToMenu();
        _screen = Object.Instantiate(Resources.Load<GameObject>("LevelScreen")).GetComponent<LevelScreen>();
        _director = _screen.GetComponentInChildren<LevelDirector>();
    }

    // A story puzzle as the player opens it: the story pages from the main menu, then its button.
    void OpenFromStory(LevelInfo level)
    {
        OpenFromMenu<StoryScreen>(1, "ButtonStoryParent");
        _screen = OpenPuzzle(level);
        _director = _screen.GetComponentInChildren<LevelDirector>();
    }

    static LevelInfo StoryLevel(int index)
    {
        LevelInfo level = SaveLoadManager.Instance.GetLevels(Story, index, 1)[0];
        Host.Step();
        return level;
    }

    // As a level list opens its level: story levels are numbered from 1 for the screen's tutorials.
    void Open(LevelInfo level, int storyNumber = -1, LevelPlayMode mode = LevelPlayMode.Play)
    {
        Assert.True(_screen.LoadLevel(level, Vector3.zero, Vector3.one, null, null, storyNumber, mode));
        Assert.True(Host.RunUntil(() => _screen.State == LevelScreen.LevelScreenState.Playing, 5f));
    }

    LevelScreenItems Items
    {
        get { return _screen.GetComponentInChildren<LevelScreenButtonManager>().Standard; }
    }

    string MovesShown
    {
        get { return Items._currentMoveCountText.text; }
    }

    void PickColour(int colour)
    {
        ColorSlot slot = _screen.GetComponentInChildren<ColorSelection>().GetComponentsInChildren<ColorSlot>()
            .First(s => s.ColorIndex == colour);
        Host.Tap(slot.gameObject);
        Host.Frames(2);
    }

    // A touch on the middle of a triangle, where the puzzle camera shows it.
    void TouchTile(TileLocation location)
    {
        Vector2 grid = location.Side == 0
            ? new Vector2(location.X + 1f / 3f, location.Y + 1f / 3f)
            : new Vector2(location.X + 2f / 3f, location.Y + 2f / 3f);
        Vector3 world = _director.GetTilesView().TileToWorldPos(TriangleUtils.GridToLocal(grid));
        Vector3 screen = Object.FindObjectOfType<AllRendering>().PuzzleCamera.WorldToScreenPoint(world);
        Host.TouchAt(screen.x, screen.y);
        Host.Frames(2);
    }

    // A move as the player makes it: a colour, then a tap, and the wave runs out.
    void Play(TakenMove move)
    {
        PickColour(move.Color);
        TouchTile(move.Location);
        Assert.True(Host.RunUntil(() => _director.GetPuzzle().TransitionManager.ActiveQueue.Count == 0, 5f));
    }

    static void Press(LevelBuilderButton[] panel, LevelButton button)
    {
        Host.Tap(panel.First(b => b.Button == button).gameObject);
        Host.Frames(2);
    }

    int ColourAt(TileLocation location)
    {
        return _director.GetPuzzle().GetTileAt(location).Color;
    }

    static Dictionary<(int, int, int), int> Board(IEnumerable<TileInfo> tiles)
    {
        return tiles.ToDictionary(t => (t.Location.X, t.Location.Y, t.Location.Side), t => t.Color);
    }

    // Two moves on the first move's tile that leave the puzzle unfinished: another colour, then back.
    static TakenMove[] WrongMoves(LevelInfo level)
    {
        TakenMove first = level.Moves[0];
        int start = level.Tiles.First(t => t.Location.Equals(first.Location)).Color;
        int other = level.Tiles.Select(t => t.Color).Distinct().First(c => c != start && c != first.Color);
        return new[] { new TakenMove(first.Location, other), new TakenMove(first.Location, start) };
    }

    #endregion

    #region Play

    [Fact]
    public void ATapFloodsTheTappedRegionAndCountsAMove()
    {
        StartGame();
        LevelInfo level = StoryLevel(2);
        Open(level, 3);
        TakenMove move = level.Moves[0];
        List<TileLocation> region = _director.GetPuzzle().GetTileAt(move.Location).TheRegion.Tiles.Select(t => t.TileLocation).ToList();

        Play(move);

        Assert.Equal(1, _director.GetTakenMoves().Count);
        Assert.All(region, location => Assert.Equal(move.Color, ColourAt(location)));
        Assert.Equal((level.MoveCount - 1).ToString(), MovesShown);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ATapThatChangesNothingIsNoMove()
    {
        StartGame();
        LevelInfo level = StoryLevel(2);
        Open(level, 3);
        TakenMove move = level.Moves[0];

        // The tapped region already has the colour.
        Play(new TakenMove(move.Location, ColourAt(move.Location)));
        // Below the board.
        PickColour(move.Color);
        Host.TouchAt(Screen.width * 0.5f, 20f);
        Host.Frames(2);

        Assert.Empty(_director.GetTakenMoves());
        Assert.Equal(level.MoveCount.ToString(), MovesShown);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void PlayingTheSolutionCompletesThePuzzleWithAPerfectScore()
    {
        StartGame();
        SaveLoadManager save = SaveLoadManager.Instance;
        LevelInfo level = StoryLevel(2);
        Open(level, 3);

        foreach (TakenMove move in level.Moves)
        {
            Play(move);
        }

        Assert.True(Host.RunUntil(() => _director.GetPuzzle().Finished, 1f));
        // The finished puzzle wraps, lands, and the screen lets go of it.
        Assert.True(Host.RunUntil(() => _screen.State == LevelScreen.LevelScreenState.Disabled, 10f));
        Assert.Equal(level.MoveCount, save.BestScoreFor(level.GetScoreGUID()));
        Assert.Equal(3, save.ScoreBadgeForGUID(level.GetScoreGUID(), level.MoveCount));
        Assert.Equal(1, save.GetStoryLevelsComplete());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void OutOfMovesThePuzzleTakesNoMoreAndOffersAReset()
    {
        StartGame();
        SaveLoadManager save = SaveLoadManager.Instance;
        LevelInfo level = StoryLevel(2);
        Open(level, 3);

        foreach (TakenMove move in WrongMoves(level))
        {
            Play(move);
        }
        Assert.True(Host.RunUntil(() => Object.FindObjectOfType<MiniPrompt>() != null, 3f));

        Play(level.Moves[0]);
        Host.Run(1f);

        Assert.False(_director.GetPuzzle().Finished);
        Assert.Equal(2, _director.GetTakenMoves().Count);
        Assert.Equal(0, save.GetStoryLevelsComplete());
        Assert.Equal(-1, save.BestScoreFor(level.GetScoreGUID()));
        Assert.Empty(Host.Exceptions);
    }

    #endregion

    #region Reset

    [Fact]
    public void ResetRestoresTheStartAndTheMoves()
    {
        StartGame();
        LevelInfo level = StoryLevel(2);
        Open(level, 3);
        foreach (TakenMove move in WrongMoves(level))
        {
            Play(move);
        }
        Host.Run(1f);

        Press(Items._testModeButtons, LevelButton.Restart);
        Assert.True(Host.RunUntil(() => !_director.IsResetting(), 5f));
        Host.Run(1f);

        Assert.Equal(Board(level.Tiles), Board(_director.GetTileInfoList()));
        Assert.Empty(_director.GetTakenMoves());
        Assert.Equal(level.MoveCount.ToString(), MovesShown);

        // The moves are there to take again: the solution finishes the puzzle.
        foreach (TakenMove move in level.Moves)
        {
            Play(move);
        }
        Assert.True(Host.RunUntil(() => _director.GetPuzzle().Finished, 1f));
        Assert.Empty(Host.Exceptions);
    }

    #endregion

    #region Hints

    [Fact]
    public void AHintShowsTheSolutionsFirstMoveAndIsPaidFor()
    {
        LaunchToMenu();
        SaveLoadManager save = SaveLoadManager.Instance;
        LevelInfo level = StoryLevel(2);
        OpenFromStory(level);
        int credits = save.GetCredits();
        TakenMove first = level.Moves[0];

        // The hints button, and the popup's first hint.
        Host.Tap("TipsButton");
        Host.Run(1f);
        Host.Tap("Button 1");
        Host.Run(2f);
        Assert.True(Host.RunUntil(() => Object.FindObjectsOfType<HintTarget>().Length == 2, 5f));

        Assert.Equal(credits - 1, save.GetCredits());
        Assert.Equal(1, save.GetNumHintsForLevel(level.GUID));
        Assert.Contains(Object.FindObjectsOfType<HintTarget>(), t => t.Number == 1);

        // While it shows, only the hinted move is taken.
        TileLocation elsewhere = level.Tiles.Select(t => t.Location)
            .First(l => _director.GetPuzzle().GetTileAt(l).TheRegion != _director.GetPuzzle().GetTileAt(first.Location).TheRegion && ColourAt(l) != first.Color);
        Play(new TakenMove(elsewhere, first.Color));
        Assert.Empty(_director.GetTakenMoves());

        Play(first);
        Host.Frames(2);
        Assert.Equal(1, _director.GetTakenMoves().Count);
        Assert.Empty(Object.FindObjectsOfType<HintTarget>());
        Assert.Empty(Host.Exceptions);
    }

    // Asking for the second hint on a fresh board shows the first as well, and both are paid for.
    [Fact]
    public void EachHintShownIsPaidFor()
    {
        StartGame();
        SaveLoadManager save = SaveLoadManager.Instance;
        LevelInfo level = StoryLevel(2);
        Open(level, 3);
        int credits = save.GetCredits();

        _screen.GetComponent<HintManager>().HintSelected(1, HintArrivalType.Full);
        Host.Run(2f);

        Assert.Equal(credits - 2, save.GetCredits());
        Assert.Equal(2, save.GetNumHintsForLevel(level.GUID));
        Assert.Empty(Host.Exceptions);
    }

    // A restart while a hint is starting leaves the next hint asked for free to show.
    [Fact]
    public void AHintAskedForAfterARestartShows()
    {
        StartGame();
        Open(StoryLevel(2), 3);
        HintManager hints = _screen.GetComponent<HintManager>();

        hints.HintSelected(0, HintArrivalType.Full);
        Press(Items._testModeButtons, LevelButton.Restart);
        Assert.True(Host.RunUntil(() => !_director.IsResetting(), 5f));
        Host.Run(1f);
        hints.HintSelected(0, HintArrivalType.Full);

        Assert.True(Host.RunUntil(() => Object.FindObjectsOfType<HintTarget>().Length > 0, 5f));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void WithoutCreditsNoHintIsShown()
    {
        StartGame();
        SaveLoadManager save = SaveLoadManager.Instance;
        LevelInfo level = StoryLevel(2);
        Open(level, 3);
        save.RemoveCredits(save.GetCredits());
        int answer = -1;

        _screen.GetComponent<HintManager>().HintSelected(0, HintArrivalType.Full, a => answer = a);
        Host.Run(1f);

        Assert.Equal(0, answer);
        Assert.Empty(Object.FindObjectsOfType<HintTarget>());
        Assert.Equal(0, save.GetNumHintsForLevel(level.GUID));
        Assert.Empty(Host.Exceptions);
    }

    #endregion

    #region Builder

    [Fact]
    public void PaintingInTheBuilderChangesTheSavedTiles()
    {
        LaunchToMenu();
        SaveLoadManager save = SaveLoadManager.Instance;
        OpenBuilder();

        // The builder's list starts with the slot for a new puzzle.
        Host.Tap(Object.FindObjectsOfType<LevelSelectButton>().First(b => b.NewLevelButton).gameObject);
        _screen = Playing();
        _director = _screen.GetComponentInChildren<LevelDirector>();
        TileLocation[] painted = { new TileLocation(0, 0, 0), new TileLocation(0, 0, 1), new TileLocation(1, 0, 0) };
        PickColour(2);
        Host.Run(1f);
        foreach (TileLocation location in painted)
        {
            TouchTile(location);
        }
        Host.Run(1f);
        Press(Items._editModeButtons, LevelButton.Done);
        Host.Run(1f);

        Assert.Equal(2, save.GetTotal(Workshop));
        LevelInfo saved = save.GetLevels(Workshop, 1, 1)[0];
        Host.Step();
        Assert.Equal(painted.ToDictionary(l => (l.X, l.Y, l.Side), l => 2), Board(saved.Tiles));
        Assert.Empty(Host.Exceptions);
    }

    // The builder's moves button shows the solver's solution as hints, in the board's colours: a
    // board painted in three regions coloured 2 3 2 is solved by its middle taking colour 2.
    [Fact]
    public void TheBuildersHintsShowTheSolversMoveInTheBoardsColours()
    {
        LaunchToMenu();
        OpenBuilder();
        Host.Tap(Object.FindObjectsOfType<LevelSelectButton>().First(b => b.NewLevelButton).gameObject);
        _screen = Playing();
        _director = _screen.GetComponentInChildren<LevelDirector>();
        foreach ((TileLocation location, int colour) in new[] { (new TileLocation(0, 0, 0), 2), (new TileLocation(0, 0, 1), 3), (new TileLocation(1, 0, 0), 2) })
        {
            PickColour(colour);
            Host.Run(1f);
            TouchTile(location);
        }
        Host.Run(2f);
        Assert.Equal("1", Items._editModeTargetText.text);
        Press(Items._editModeButtons, LevelButton.Moves);
        Host.Run(1f);
        Host.Tap("Button " + I2.Loc.ScriptLocalization.Get("_POPB_CANCEL"));
        Host.Run(1f);

        // The first hint's marker sits on the colour it asks for.
        _screen.GetComponent<HintManager>().HintSelected(0, HintArrivalType.Full);
        Vector2 slot = _screen.GetComponentInChildren<ColorSelection>().GetSlotPosition(2);
        Assert.True(Host.RunUntil(() => Object.FindObjectsOfType<HintTarget>().Any(t => (Vector2)t.transform.position == slot), 2f));
        Assert.Empty(Host.Exceptions);
    }

    #endregion

    #region Level codes

    [Fact]
    public void ALevelCodeDecodesToTheSamePuzzle()
    {
        // Two long runs of one colour (past the 27 a letter counts), short runs, and both triangle sides.
        List<TileInfo> tiles = new List<TileInfo>();
        for (int x = -6; x <= 6; x++)
        {
            tiles.Add(new TileInfo(x, -2, 0, 1));
            tiles.Add(new TileInfo(x, -2, 1, 1));
            tiles.Add(new TileInfo(x, 1, 0, 2 + (x & 1)));
            tiles.Add(new TileInfo(x, 1, 1, 4));
        }
        LevelInfo level = new LevelInfo("code", LevelType.LocalWorkshop, tiles, "Story2")
        {
            MoveCount = 3,
            Moves = new List<TakenMove> { new TakenMove(0, 1, 1, 3), new TakenMove(-6, -2, 0, 4), new TakenMove(0, 1, 1, 2) },
        };

        LevelInfo decoded = new LevelInfo("copy", LevelType.OnlineLatest);
        Assert.True(LevelEncoder.Decode(LevelEncoder.Encode(level), decoded));

        Assert.Equal(Board(tiles), Board(decoded.Tiles));
        Assert.Equal(tiles.Count, decoded.Tiles.Count);
        Assert.Equal("Story2", decoded.Palette);
        Assert.Equal(3, decoded.MoveCount);
        Assert.Equal(level.Moves.Select(m => (m.Location.X, m.Location.Y, m.Location.Side, m.Color)),
            decoded.Moves.Select(m => (m.Location.X, m.Location.Y, m.Location.Side, m.Color)));
    }

    [Theory]
    [InlineData("")]
    [InlineData("02|Story1|-9|-5|20|400|0X99|1||0|10b")]
    [InlineData("01|Story1|-9|-5|20")]
    [InlineData("01|Story1|-9|-5|0|400|0X99|1||0|10b")]
    [InlineData("01|Story1|-9|-5|20|99999|0h|1||0|10b")]
    public void AMalformedLevelCodeIsRefused(string code)
    {
        Assert.False(LevelEncoder.Decode(code, new LevelInfo("bad", LevelType.OnlineLatest)));
    }

    // A local puzzle code, typed in the settings' code popup, opens the story puzzle it names.
    [Fact]
    public void ALocalPuzzleCodeOpensTheStoryPuzzleItNames()
    {
        LaunchToMenu();
        foreach (string button in new[] { "_settingsButton", "_creditsButton", "_codeButton", "_fieldGift" })
        {
            Host.Tap(button);
            Host.Run(1f);
        }
        Host.Type("localpuzzle?Story1-2");
        Host.Tap("Button " + I2.Loc.ScriptLocalization.Get("_POPB_DONE"));
        Host.Run(2f);
        _screen = Playing();
        _director = _screen.GetComponentInChildren<LevelDirector>();

        LevelInfo level = StoryLevel(1);
        Assert.Equal("Story1-2", level.GUID);
        Assert.All(level.Tiles, tile => Assert.Equal(tile.Color, ColourAt(tile.Location)));
        Assert.Empty(Host.Exceptions);
    }

    #endregion

    #region Rating popup

    // Page 3 gives no rank: its last puzzle played to its end asks for a rating, and five stars
    // then rate-now open a store page once.
    [Fact]
    public void FinishingTheThirdStoryPageAsksForARating()
    {
        LaunchToMenu();
        SaveLoadManager save = SaveLoadManager.Instance;
        LevelInfo[] levels = save.GetLevels(Story, 0, 18);
        Host.Step();
        foreach (LevelInfo level in levels.Take(17))
        {
            save.SetScoreFor(level.GetScoreGUID(), level.MoveCount);
        }
        StandInStore.Pays = true;
        OpenFromMenu<StoryScreen>(1, "ButtonStoryParent");
        BuyOnTheLockedPage();
        _screen = OpenPuzzle(levels[17]);
        _director = _screen.GetComponentInChildren<LevelDirector>();
        foreach (TakenMove move in levels[17].Moves)
        {
            Play(move);
        }

        Assert.True(Host.RunUntil(() => Object.FindObjectOfType<RatingPopup>() != null, 15f));
        Host.Run(1f);
        Host.Tap("Star5");
        Host.Frames(2);
        Host.Tap("_doneButton");
        Host.Run(1f);
        Host.Tap(Object.FindObjectOfType<KamiPopupGeneric>().GetComponentsInChildren<KamiPopupGenericButton>().First(b => b.Index == 1).gameObject);
        Host.Run(1f);

        Assert.Single(Host.OpenedUrls);
        Assert.True(save.HasReviewed());
        Assert.Empty(Host.Exceptions);
    }

    #endregion

    #region Tutorial

    [Fact]
    public void TheFirstPuzzlesTutorialStepsCompleteWhenTheirActionIsDone()
    {
        StartGame();
        Tutorial tutorial = Tutorial.Instance;
        LevelInfo level = StoryLevel(0);
        Open(level, 1);
        TakenMove move = level.Moves[0];

        Assert.True(Host.RunUntil(() => tutorial.StepShowing(TutorialStep.ColourSelect), 2f));
        // The step asks for a colour: the board takes no move yet.
        TouchTile(move.Location);
        Assert.Empty(_director.GetTakenMoves());

        PickColour(move.Color);
        Assert.True(Host.RunUntil(() => tutorial.StepShowing(TutorialStep.FillArea), 2f));
        Assert.True(tutorial.HasSeenStep(TutorialStep.ColourSelect));

        TouchTile(move.Location);
        Assert.False(tutorial.ShowingStep);
        Assert.True(tutorial.HasSeenStep(TutorialStep.FillArea));
        Assert.Equal(1, _director.GetTakenMoves().Count);
        Assert.Empty(Host.Exceptions);
    }

    #endregion
}
