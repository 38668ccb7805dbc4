using System.Collections.Generic;
using System.Linq;
using System.Threading;
using KamiModel;
using KamiSolver;
using Xunit;

/// <summary>
/// The solver on puzzles of its own: a model filled as the level director fills it, and
/// the search run on its thread and reported on the main thread.
/// </summary>
public class SolverTests : GameTest
{
    // One row of triangles, each touching the next: a path of seven regions coloured 1 2 1 2 1 2 1.
    // Every move joins at most three regions into one, so three moves is the least; flooding from
    // one end takes six.
    static List<TileInfo> Stripes()
    {
        List<TileInfo> tiles = new List<TileInfo>();
        for (int i = 0; i < 7; i++)
        {
            tiles.Add(new TileInfo(i / 2, 0, i % 2, 1 + i % 2));
        }
        return tiles;
    }

    static PuzzleModel Model(List<TileInfo> tiles)
    {
        PuzzleModel puzzle = new PuzzleModel();
        puzzle.Init(true);
        puzzle.SetLevelInfo(new LevelInfo("solver", LevelType.LocalWorkshop, tiles, "Story1"));
        return puzzle;
    }

    // Runs the job; its finish is reported from the main thread's polling, once a frame while the
    // thread works (in real time: a frame here takes a millisecond).
    static bool Solve(SolverASync solver)
    {
        bool reported = false;
        solver.EventJobFinished += () => reported = true;
        solver.Start();
        Assert.True(UnityEngine.Host.RunUntil(() => { Thread.Sleep(1); return solver.Update(); }, 60f));
        return reported;
    }

    [Fact]
    public void TheSolverFindsTheShortestSolution()
    {
        SolverASync solver = new SolverASync { ThePuzzle = Model(Stripes()) };

        Assert.True(Solve(solver));

        Assert.Equal(3, solver.BestMoves.Length);
    }

    [Fact]
    public void APuzzleInTwoPiecesHasNoSolution()
    {
        List<TileInfo> tiles = Stripes();
        tiles.Add(new TileInfo(-3, 3, 0, 2));

        SolverASync solver = new SolverASync { ThePuzzle = Model(tiles) };

        Assert.True(Solve(solver));
        Assert.Null(solver.BestMoves);
    }

    [Fact]
    public void AnAbortedSolverNeverReports()
    {
        SolverASync solver = new SolverASync { ThePuzzle = Model(Stripes()) };
        bool reported = false;
        solver.EventJobFinished += () => reported = true;

        solver.Start();
        solver.Abort();
        Assert.True(UnityEngine.Host.RunUntil(() => { Thread.Sleep(1); return solver.IsDone; }, 60f));
        UnityEngine.Host.Frames(2);

        Assert.True(solver.Update());
        Assert.False(reported);
    }

    [Fact]
    public void UndoTakesBackTheLastMove()
    {
        PuzzleNodes nodes = new GamePuzzleToNodes().MakeNodes(Model(Stripes()));
        int[] colours = (int[])nodes.ColorCount.Clone();
        int active = nodes.ActiveNodeCount;
        PuzzleStage stage = new PuzzleStage(nodes, int.MaxValue, new Move[nodes.Nodes.Length * (nodes.ColorsActive() - 1)]);
        // The middle region, joining its two neighbours.
        Move join = stage.MovesArray.Take(stage.MovesCount).First(m => m.NewNeighbours.Count == 2);

        nodes.PerformMove(join);
        Assert.Equal(active - 2, nodes.ActiveNodeCount);
        nodes.UndoMove();

        Assert.Equal(active, nodes.ActiveNodeCount);
        Assert.Equal(colours, nodes.ColorCount);
        Assert.Empty(nodes.GetTakenMoves());
    }
}
