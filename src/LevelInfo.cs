using System;
using System.Collections.Generic;
using System.IO;
using I2.Loc;
using Parse;
using UnityEngine;

/// <summary>
/// One puzzle: its identity and type, tiles, solution, palette and move target, the counts the
/// server keeps for it, where it was opened from, whether it has loaded yet, and the time spent
/// playing it. Online counts are changed on the server through the Increment methods; the
/// callers keep the local fields in step themselves.
/// </summary>
public class LevelInfo
{
	public enum LoadState
	{
		NotLoaded,
		Loading,
		Loaded,
		Failed
	}

	private const string LEVEL_CLASS = "Level";
	private const string DEFAULT_WORKSHOP_PALETTE = "1WDefault";

	public string GUID;
	public LevelType Type;
	public List<TileInfo> Tiles;
	public List<TakenMove> Moves;
	public int MoveCount;
	public string Palette;
	public string UserGUID;

	// Counts kept by the server for online puzzles. Fields, so that server values can be read
	// straight into them.
	public int NumStars;
	public int Completes;
	public int Resets;
	public int DailyAttempts;
	public float Quality;
	public string EndlessId;
	public int EndlessDifficulty;
	public bool Deleted;

	/// <summary>
	/// The day the puzzle is (or, while an admin reorders, will be) the daily challenge; -1 if
	/// never. DailyChallengeDayOriginal keeps the day as loaded.
	/// </summary>
	public int DailyChallengeDay = -1;
	public int DailyChallengeDayOriginal = -1;

	/// <summary>
	/// An empty slot of the builder that no puzzle has been saved to yet.
	/// </summary>
	public bool BlankLevel;
	public int StoryPage;
	public int OpenedPageIndex;

	public LoadState IsLoaded { get; private set; }
	public Coroutine LoadRoutine { get; private set; }

	private float _secondsSpent;
	private float _timerStarted;
	private bool _timerOn;

	public LevelInfo(LevelType type)
	{
		Type = type;
		IsLoaded = LoadState.NotLoaded;
	}

	public LevelInfo(string guid, LevelType type) : this(type)
	{
		GUID = guid;
	}

	/// <summary>
	/// A puzzle made from tiles at hand, so it counts as loaded.
	/// </summary>
	public LevelInfo(string guid, LevelType type, List<TileInfo> tiles, string palette) : this(guid, type)
	{
		Tiles = tiles;
		Palette = palette;
		IsLoaded = LoadState.Loaded;
	}

	/// <summary>
	/// A new empty builder puzzle with a fresh GUID and the default builder palette.
	/// </summary>
	public static LevelInfo EmptyWorkshop()
	{
		return new LevelInfo(SaveLoadManager.GetGUID(), LevelType.LocalWorkshop, new List<TileInfo>(), DEFAULT_WORKSHOP_PALETTE);
	}

	#region Loading

	/// <summary>
	/// A loading coroutine may finish within StartCoroutine, before this is called, so a result it
	/// already reported is kept.
	/// </summary>
	public void ReportLoadStarted(Coroutine routine)
	{
		LoadRoutine = routine;
		if (IsLoaded == LoadState.NotLoaded)
		{
			IsLoaded = LoadState.Loading;
		}
	}

	public void ReportLoadSuccess()
	{
		IsLoaded = LoadState.Loaded;
		LoadRoutine = null;
	}

	public void ReportLoadFailed()
	{
		IsLoaded = LoadState.Failed;
		LoadRoutine = null;
	}

	#endregion

	#region Copies and checks

	/// <summary>
	/// A loaded copy to edit in the builder, with its own tile and move lists. An admin puzzle
	/// stays an admin puzzle; anything else becomes a local builder puzzle.
	/// </summary>
	public LevelInfo CloneForWorkshop()
	{
		LevelType type = Type == LevelType.AdminEdit ? LevelType.AdminEdit : LevelType.LocalWorkshop;
		LevelInfo copy = new LevelInfo(GUID, type, Tiles != null ? new List<TileInfo>(Tiles) : new List<TileInfo>(), Palette);
		copy.Moves = Moves != null ? new List<TakenMove>(Moves) : null;
		copy.MoveCount = MoveCount;
		copy.UserGUID = UserGUID;
		copy.StoryPage = StoryPage;
		copy.OpenedPageIndex = OpenedPageIndex;
		return copy;
	}

	/// <summary>
	/// True when the puzzle has tiles and they form one connected piece, which the wrap at the end
	/// of a puzzle needs.
	/// </summary>
	public bool CheckValidForExit()
	{
		if (Tiles == null || Tiles.Count == 0)
		{
			return false;
		}

		HashSet<TileLocation> locations = new HashSet<TileLocation>(new TileLocationComparer());
		for (int i = 0; i < Tiles.Count; i++)
		{
			if (Tiles[i].Color > 0)
			{
				locations.Add(Tiles[i].Location);
			}
		}

		if (locations.Count == 0)
		{
			return false;
		}

		HashSet<TileLocation> reached = new HashSet<TileLocation>(new TileLocationComparer());
		Stack<TileLocation> open = new Stack<TileLocation>();
		foreach (TileLocation start in locations)
		{
			open.Push(start);
			reached.Add(start);
			break;
		}

		TileLocation[] neighbours = new TileLocation[3];
		while (open.Count > 0)
		{
			TileLocation location = open.Pop();
			NeighbourLocations(location, neighbours);
			for (int i = 0; i < 3; i++)
			{
				if (locations.Contains(neighbours[i]) && reached.Add(neighbours[i]))
				{
					open.Push(neighbours[i]);
				}
			}
		}

		return reached.Count == locations.Count;
	}

	/// <summary>
	/// A puzzle can be published when its shape is valid and it uses at least two colours. If not,
	/// the player is told and false is returned.
	/// </summary>
	public bool CheckReadyForPublish()
	{
		if (CheckValidForExit() && ColoursUsed() >= 2)
		{
			return true;
		}

		SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo(
			ScriptLocalization.Get("_POPT_INVALIDSHAPE"),
			ScriptLocalization.Get("_POPM_INVALIDSHAPE"),
			new string[] { ScriptLocalization.Get("_POPB_OKAY") },
			null));
		return false;
	}

	private int ColoursUsed()
	{
		HashSet<int> colours = new HashSet<int>();
		if (Tiles != null)
		{
			for (int i = 0; i < Tiles.Count; i++)
			{
				if (Tiles[i].Color > 0)
				{
					colours.Add(Tiles[i].Color);
				}
			}
		}
		return colours.Count;
	}

	private static void NeighbourLocations(TileLocation location, TileLocation[] result)
	{
		// The same neighbours as PuzzleModel.GetTileNeighbour: base, left and right.
		if (location.Side == 0)
		{
			result[0] = new TileLocation(location.X, location.Y - 1, 1);
			result[1] = new TileLocation(location.X - 1, location.Y, 1);
			result[2] = new TileLocation(location.X, location.Y, 1);
		}
		else
		{
			result[0] = new TileLocation(location.X, location.Y + 1, 0);
			result[1] = new TileLocation(location.X + 1, location.Y, 0);
			result[2] = new TileLocation(location.X, location.Y, 0);
		}
	}

	/// <summary>
	/// Renames a builder or admin puzzle: its saved file is moved to the new name, which becomes
	/// its GUID. Characters that can't be in a file name are dropped.
	/// </summary>
	public void RenameFile(string newName)
	{
		if (string.IsNullOrEmpty(newName))
		{
			return;
		}

		foreach (char c in Path.GetInvalidFileNameChars())
		{
			newName = newName.Replace(c.ToString(), string.Empty);
		}

		if (newName.Length == 0 || newName == GUID)
		{
			return;
		}

		string oldPath = PathForGUID(GUID);
		string newPath = PathForGUID(newName);
		if (oldPath == null || newPath == null || File.Exists(newPath))
		{
			return;
		}

		if (File.Exists(oldPath))
		{
			File.Move(oldPath, newPath);
		}
		GUID = newName;
	}

	private string PathForGUID(string guid)
	{
		if (guid == null)
		{
			return null;
		}
		if (Type == LevelType.AdminEdit)
		{
			return LevelEncoder.GUIDToAdminEditPath(guid);
		}
		if (Type == LevelType.LocalWorkshop)
		{
			return LevelEncoder.GUIDToUserPath(guid);
		}
		return null;
	}

	#endregion

	#region Display

	/// <summary>
	/// The key the player's best score for this puzzle is saved under.
	/// </summary>
	public string GetScoreGUID()
	{
		return GUID;
	}

	/// <summary>
	/// Scores are shown for puzzles with a move target that the player did not make.
	/// </summary>
	public bool ShowScore()
	{
		return !BlankLevel && MoveCount > 0 && Type != LevelType.LocalWorkshop && Type != LevelType.AdminEdit && Type != LevelType.OnlineSelf;
	}

	/// <summary>
	/// Published puzzles show the bar with their stars and favourite button.
	/// </summary>
	public bool ShowInfoBar()
	{
		if (BlankLevel)
		{
			return false;
		}

		switch (Type)
		{
			case LevelType.OnlineLatest:
			case LevelType.OnlinePopular:
			case LevelType.OnlineUser:
			case LevelType.OnlineSelf:
			case LevelType.Favourites:
			case LevelType.Username:
			case LevelType.Following:
			case LevelType.AdminDailyChallenge:
			case LevelType.AdminPalette:
			case LevelType.AdminMoves:
			case LevelType.AdminAllTime:
			case LevelType.AdminQuality:
			case LevelType.AdminReports:
			case LevelType.AdminEndless:
				return true;
			default:
				return false;
		}
	}

	#endregion

	#region Timer

	/// <summary>
	/// Starts counting play time on top of the time saved for this puzzle. Starting again while
	/// running keeps the running stretch.
	/// </summary>
	public void TimerStart()
	{
		if (_timerOn)
		{
			return;
		}

		_secondsSpent = AbstractSingleton<SaveLoadManager>.Instance.GetPuzzleSeconds(TimerKey());
		_timerStarted = Time.time;
		_timerOn = true;
	}

	/// <summary>
	/// Banks the running stretch and saves the total.
	/// </summary>
	public void TimerStop()
	{
		if (!_timerOn)
		{
			return;
		}

		BankTime();
		_timerOn = false;
	}

	/// <summary>
	/// Total seconds played on this puzzle, including the running stretch.
	/// </summary>
	public float GetSecondsSpend()
	{
		if (_timerOn)
		{
			BankTime();
		}
		else
		{
			_secondsSpent = AbstractSingleton<SaveLoadManager>.Instance.GetPuzzleSeconds(TimerKey());
		}
		return _secondsSpent;
	}

	private void BankTime()
	{
		_secondsSpent += Time.time - _timerStarted;
		_timerStarted = Time.time;
		AbstractSingleton<SaveLoadManager>.Instance.SetPuzzleSeconds(TimerKey(), _secondsSpent);
	}

	private string TimerKey()
	{
		return GUID ?? string.Empty;
	}

	#endregion

	#region Online counts

	/// <summary>
	/// Counts one more attempt at the puzzle on the server.
	/// </summary>
	public void IncrementResets()
	{
		IncrementOnline("Resets");
	}

	/// <summary>
	/// Counts one more perfect solve on the server.
	/// </summary>
	public void IncrementCompletes()
	{
		IncrementOnline("Completes");
	}

	/// <summary>
	/// Counts one more player trying the daily challenge on the server.
	/// </summary>
	public void IncrementDailyAttempts()
	{
		IncrementOnline("DailyAttempts");
	}

	public bool IsOnline()
	{
		return Type != LevelType.Story && Type != LevelType.LocalWorkshop && Type != LevelType.AdminEdit && Type != LevelType.ARHuntA;
	}

	private void IncrementOnline(string key)
	{
		if (!IsOnline() || string.IsNullOrEmpty(GUID) || BlankLevel)
		{
			return;
		}

		ParseObject level = ParseObject.CreateWithoutData(LEVEL_CLASS, GUID);
		level.Increment(key);
		string guid = GUID;
		level.SaveAsync().ContinueWith(t =>
		{
			if (t.IsFaulted || t.IsCanceled)
			{
				Debug.Log("Could not count " + key + " for level " + guid);
			}
		});
	}

	#endregion
}
