using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KamiSaving;
using Parse;
using SaveGame;

/// <summary>
/// Every level list by LevelListID, created on first use, and the player's progress through them:
/// story pages, the workshop folder of .puz files, favourites (kept in the synced save), followed
/// players, found players, beaten and reported puzzles and completion counts. List counts that
/// arrive from other threads are queued and raised from UpdateLevels on the main thread.
/// </summary>
public class LevelSaveData
{
	public const string STORY_LIST_PATH = "Levels/StoryLevels";
	const int ONLINE_LIST_MAX = 100;
	const int USER_SEARCH_LIMIT = 60;
	const string LEVEL_CLASS = "Level";

	public event SaveLoadManager.LevelCountEvent EventLevelCountUpdated;

	Dictionary<LevelListID, AbstractLevelList> _levelLists = new Dictionary<LevelListID, AbstractLevelList>(new LevelListIDComparer());
	Queue<LevelCountInfo> _countUpdates = new Queue<LevelCountInfo>();
	List<string> _favourites = new List<string>();
	List<string> _favouritesListed = new List<string>();
	List<string> _foundUsers = new List<string>();
	int _levelSavePosition = -1;
	LevelInfo _beatLevel;
	int _beatMoveCount;

	public LevelSaveData()
	{
	}

	/// <summary>
	/// Loads the story list so progress can be counted, makes the workshop folder and reads the
	/// favourites from the save.
	/// </summary>
	public void Init()
	{
		GetLevelList(new LevelListID(LevelType.Story));
		Directory.CreateDirectory(UserLevelsPath());
		RefreshFavourites();
	}

	public void UpdateLevels()
	{
		while (true)
		{
			LevelCountInfo info;
			lock (_countUpdates)
			{
				if (_countUpdates.Count == 0)
				{
					break;
				}
				info = _countUpdates.Dequeue();
			}
			if (info.HasUpdated && EventLevelCountUpdated != null)
			{
				EventLevelCountUpdated(info.LevelID, info.LevelCount);
			}
		}
	}

	/// <summary>
	/// May be called from any thread; the event is raised on the next UpdateLevels.
	/// </summary>
	void QueueCountUpdate(LevelListID listID, int count)
	{
		LevelCountInfo info = new LevelCountInfo();
		info.HasUpdated = true;
		info.LevelCount = count;
		info.LevelID = listID;
		lock (_countUpdates)
		{
			_countUpdates.Enqueue(info);
		}
	}

	void QueueTotal(LevelListID listID)
	{
		QueueCountUpdate(listID, GetTotal(listID));
	}

	static string UserLevelsPath()
	{
		return Application.persistentDataPath + SaveLoadManager.USER_LEVELS_SAVE_PATH;
	}

	static KamiSaveState State()
	{
		return BaseSaveGameManager<KamiSaveState>.State();
	}

	// #################################################
	// PLAY COUNTS

	public int HasPlayedDaily(string guid)
	{
		return PlayerPrefs.GetInt(SaveKeys.PLAYED_DAILY_PREFIX + guid);
	}

	public void IncHasPlayedDaily(string guid)
	{
		PlayerPrefs.SetInt(SaveKeys.PLAYED_DAILY_PREFIX + guid, HasPlayedDaily(guid) + 1);
	}

	public int HasPlayedStory(int storyNum)
	{
		return PlayerPrefs.GetInt(SaveKeys.PLAYED_STORY_PREFIX + storyNum);
	}

	public void IncHasPlayedStory(int storyNum)
	{
		PlayerPrefs.SetInt(SaveKeys.PLAYED_STORY_PREFIX + storyNum, HasPlayedStory(storyNum) + 1);
	}

	public int HasFailedStory(int storyNum)
	{
		return PlayerPrefs.GetInt(SaveKeys.FAILED_STORY_PREFIX + storyNum);
	}

	public void IncHasFailedStory(int storyNum)
	{
		PlayerPrefs.SetInt(SaveKeys.FAILED_STORY_PREFIX + storyNum, HasFailedStory(storyNum) + 1);
	}

	// #################################################
	// FAVOURITES

	/// <summary>
	/// Rebuilds the favourites from the save, most recently favourited first, and hands them to
	/// the favourites list.
	/// </summary>
	public void RefreshFavourites()
	{
		List<PlayedPuzzleState> favourites = State().Puzzles.Where(p => p.isFavourite.Get()).ToList();
		favourites.Sort((a, b) => b.isFavourite.GetTimeChanged().CompareTo(a.isFavourite.GetTimeChanged()));
		_favourites = favourites.Select(p => p.id.Get()).ToList();

		LevelListID listID = new LevelListID(LevelType.Favourites);
		AbstractLevelList list;
		LevelListOnlineKnownList known = _levelLists.TryGetValue(listID, out list) ? list as LevelListOnlineKnownList : null;
		// Handing over a new list drops what was loaded, so it is only done on a change.
		if (known != null && !_favourites.SequenceEqual(_favouritesListed))
		{
			known.SetGuidList(new List<string>(_favourites));
		}
		_favouritesListed = new List<string>(_favourites);
		QueueCountUpdate(listID, _favourites.Count);
	}

	public List<string> GetFavourites()
	{
		return _favourites;
	}

	public bool GetIsFavourite(string guid)
	{
		PlayedPuzzleState puzzle = State().GetPuzzle(guid);
		return puzzle != null && puzzle.isFavourite.Get();
	}

	/// <summary>
	/// Stored in the synced save; a change also moves the puzzle's favourite count online.
	/// </summary>
	public void SetIsFavourite(LevelInfo levelInfo, bool favourite, bool refreshList)
	{
		if (levelInfo == null || levelInfo.GUID == null)
		{
			return;
		}
		if (GetIsFavourite(levelInfo.GUID) != favourite)
		{
			State().AddPuzzle(levelInfo.GUID).isFavourite.Set(favourite);
			if (levelInfo.IsOnline())
			{
				IncrementOnline(levelInfo.GUID, "Stars", favourite ? 1 : -1);
			}
		}
		if (refreshList)
		{
			RefreshFavourites();
		}
	}

	/// <summary>
	/// Raises a count kept on a published puzzle by amount; failures are only logged.
	/// </summary>
	static void IncrementOnline(string guid, string key, int amount)
	{
		ParseObject level = ParseObject.CreateWithoutData(LEVEL_CLASS, guid);
		level.Increment(key, amount);
		level.SaveAsync().ContinueWith(t =>
		{
			if (t.IsFaulted || t.IsCanceled)
			{
				Debug.Log("Could not count " + key + " for level " + guid);
			}
		});
	}

	// #################################################
	// FOLLOWED AND FOUND PLAYERS

	List<string> LoadFollowed()
	{
		return new List<string>(PlayerPrefsX.GetStringArray(SaveKeys.FOLLOWED_USERS_KEY));
	}

	public int GetNumFollowed()
	{
		return LoadFollowed().Count;
	}

	public string[] GetFollowedUsers(int startIndex, int count)
	{
		return Slice(LoadFollowed(), startIndex, count);
	}

	public bool GetIsFollowingUser(string userID)
	{
		return LoadFollowed().Contains(userID);
	}

	/// <summary>
	/// The newest follow comes first.
	/// </summary>
	public void SetIsFollowingUser(string userID, bool follow, bool refresh)
	{
		List<string> followed = LoadFollowed();
		bool changed = follow ? !followed.Contains(userID) : followed.Remove(userID);
		if (follow && changed)
		{
			followed.Insert(0, userID);
		}
		if (changed)
		{
			PlayerPrefsX.SetStringArray(SaveKeys.FOLLOWED_USERS_KEY, followed.ToArray());
			PlayerPrefs.Save();
		}
		if (refresh)
		{
			QueueCountUpdate(new LevelListID(LevelType.Following), followed.Count);
		}
	}

	public string[] GetUsers(int startIndex, int count)
	{
		lock (_foundUsers)
		{
			return Slice(_foundUsers, startIndex, count);
		}
	}

	/// <summary>
	/// Finds players whose name starts with the text. The ids found replace the last search and
	/// reach the callback on the thread the answer came on; a failed search finds nobody.
	/// </summary>
	public void GetUsersByName(string name, Action<List<string>> callback)
	{
		ParseUser.Query.WhereStartsWith("username", name ?? string.Empty).Limit(USER_SEARCH_LIMIT).FindAsync().ContinueWith(t =>
		{
			List<string> ids = new List<string>();
			if (!t.IsFaulted && !t.IsCanceled && t.Result != null)
			{
				ids.AddRange(t.Result.Select(u => u.ObjectId));
			}
			lock (_foundUsers)
			{
				_foundUsers.Clear();
				_foundUsers.AddRange(ids);
			}
			QueueCountUpdate(new LevelListID(LevelType.Username), ids.Count);
			if (callback != null)
			{
				callback(ids);
			}
		});
	}

	static string[] Slice(List<string> list, int startIndex, int count)
	{
		int start = Mathf.Max(0, startIndex);
		int end = Mathf.Min(list.Count, startIndex + count);
		return end <= start ? new string[0] : list.GetRange(start, end - start).ToArray();
	}

	// #################################################
	// REPORTED AND BEATEN PUZZLES

	/// <summary>
	/// A puzzle is reported once from this device; the report raises its count online.
	/// </summary>
	public void SetReported(LevelInfo levelInfo)
	{
		if (levelInfo == null || levelInfo.GUID == null)
		{
			return;
		}
		List<string> reported = new List<string>(PlayerPrefsX.GetStringArray(SaveKeys.REPORTED_LEVELS_KEY));
		if (reported.Contains(levelInfo.GUID))
		{
			return;
		}
		reported.Add(levelInfo.GUID);
		PlayerPrefsX.SetStringArray(SaveKeys.REPORTED_LEVELS_KEY, reported.ToArray());
		PlayerPrefs.Save();
		IncrementOnline(levelInfo.GUID, "Reports", 1);
	}

	/// <summary>
	/// Held until the solve is confirmed by CheckBeatUserLevel or dropped by ClearBeatUserLevel.
	/// </summary>
	public void BeatUserLevel(LevelInfo levelInfo, List<TakenMove> moves)
	{
		_beatLevel = levelInfo;
		_beatMoveCount = moves == null ? 0 : moves.Count;
	}

	/// <summary>
	/// Records a held solve that took fewer moves than the puzzle's target, with the fewest moves
	/// per puzzle, and counts the beat on the puzzle online.
	/// </summary>
	public void CheckBeatUserLevel()
	{
		if (_beatLevel == null || _beatLevel.GUID == null)
		{
			ClearBeatUserLevel();
			return;
		}
		string guid = _beatLevel.GUID;
		List<string> beaten = new List<string>(PlayerPrefsX.GetStringArray(SaveKeys.BEATEN_LEVELS_KEY));
		int index = beaten.FindIndex(entry => entry.StartsWith(guid + "|"));
		int best;
		bool isNew = index < 0;
		if (isNew || (int.TryParse(beaten[index].Substring(guid.Length + 1), out best) && _beatMoveCount < best))
		{
			if (!isNew)
			{
				beaten.RemoveAt(index);
			}
			beaten.Add(guid + "|" + _beatMoveCount);
			PlayerPrefsX.SetStringArray(SaveKeys.BEATEN_LEVELS_KEY, beaten.ToArray());
			PlayerPrefs.Save();
		}
		if (isNew)
		{
			IncrementOnline(guid, "Beaten", 1);
		}
		ClearBeatUserLevel();
	}

	public void ClearBeatUserLevel()
	{
		_beatLevel = null;
		_beatMoveCount = 0;
	}

	// #################################################
	// STORY PROGRESS

	LevelListApp StoryList()
	{
		return GetLevelList(new LevelListID(LevelType.Story)) as LevelListApp;
	}

	bool IsPerfect(LevelInfo level)
	{
		return level != null && SaveLoadManager.Instance.ScoreBadgeForGUID(level.GetScoreGUID(), level.MoveCount) == 3;
	}

	public bool StoryPageCompleteFor(LevelInfo levelInfo)
	{
		return levelInfo != null && GetStoryPageComplete(levelInfo.StoryPage);
	}

	/// <summary>
	/// A page, counted from 1, is complete when every puzzle on it is perfect; a page outside the
	/// story is never complete.
	/// </summary>
	public bool GetStoryPageComplete(int page)
	{
		LevelListApp story = StoryList();
		if (story == null || page < 1 || page > story.GetPageCount())
		{
			return false;
		}
		foreach (int index in story.GetIndicesOnPage(page))
		{
			if (!IsPerfect(story.GetLevelData(index)))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Only the story is made of pages, so other lists have none complete.
	/// </summary>
	public int GetPagesComplete(LevelType type)
	{
		if (type != LevelType.Story)
		{
			return 0;
		}
		LevelListApp story = StoryList();
		int complete = 0;
		for (int page = 1; story != null && page <= story.GetPageCount(); page++)
		{
			if (GetStoryPageComplete(page))
			{
				complete++;
			}
		}
		return complete;
	}

	/// <summary>
	/// The first page, counted from 1, that is not complete; the last page once all are.
	/// </summary>
	public int GetStoryPageEarliestIncomplete()
	{
		LevelListApp story = StoryList();
		int pages = story == null ? 0 : story.GetPageCount();
		for (int page = 1; page <= pages; page++)
		{
			if (!GetStoryPageComplete(page))
			{
				return page;
			}
		}
		return Mathf.Max(1, pages);
	}

	/// <summary>
	/// A page unlocks once enough story puzzles are perfect (ScoreConfig); page 1 is always open.
	/// </summary>
	public bool GetStoryPageUnlocked(int page)
	{
		if (page <= 1)
		{
			return true;
		}
		return GetStoryLevelsComplete() >= ScoreConfig.GetRequiredScoreForPageIndex(page - 1);
	}

	public int GetStoryLevelsComplete()
	{
		LevelListApp story = StoryList();
		int complete = 0;
		for (int i = 0; story != null && i < story.GetTotal(); i++)
		{
			if (IsPerfect(story.GetLevelData(i)))
			{
				complete++;
			}
		}
		return complete;
	}

	public int GetStoryHintsUsed()
	{
		LevelListApp story = StoryList();
		int hints = 0;
		for (int i = 0; story != null && i < story.GetTotal(); i++)
		{
			LevelInfo level = story.GetLevelData(i);
			if (level != null)
			{
				hints += SaveLoadManager.Instance.GetNumHintsForLevel(level.GUID);
			}
		}
		return hints;
	}

	// #################################################
	// COMPLETION COUNTS

	/// <summary>
	/// Puzzles made by other players count together whichever list they were played from.
	/// </summary>
	static string CompleteCountKey(LevelType type)
	{
		switch (type)
		{
			case LevelType.OnlineLatest:
			case LevelType.OnlinePopular:
			case LevelType.OnlineUser:
			case LevelType.Favourites:
			case LevelType.Username:
			case LevelType.Following:
				return SaveKeys.LEVELS_COMPLETE_PREFIX + "Explore";
			default:
				return SaveKeys.LEVELS_COMPLETE_PREFIX + type;
		}
	}

	public void SaveLevelComplete(LevelType type)
	{
		string key = CompleteCountKey(type);
		PlayerPrefs.SetInt(key, PlayerPrefs.GetInt(key) + 1);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Story completion is counted from the saved scores, so it follows the synced save.
	/// </summary>
	public int GetLevelsComplete(LevelType type)
	{
		if (type == LevelType.Story)
		{
			return GetStoryLevelsComplete();
		}
		return PlayerPrefs.GetInt(CompleteCountKey(type));
	}

	// #################################################
	// LEVEL LISTS

	public AbstractLevelList GetLevelList(LevelListID levelListID)
	{
		if (levelListID == null)
		{
			return null;
		}
		AbstractLevelList list;
		if (!_levelLists.TryGetValue(levelListID, out list))
		{
			list = CreateLevelList(levelListID);
			if (list != null)
			{
				list.ListID = levelListID;
				list.EventLevelCountUpdated += HandleListCountUpdated;
				_levelLists[levelListID] = list;
			}
		}
		return list;
	}

	/// <summary>
	/// Raised by the lists, often from other threads.
	/// </summary>
	void HandleListCountUpdated(int levelCount, LevelListID levelID)
	{
		QueueCountUpdate(levelID, levelID.Type == LevelType.LocalWorkshop ? levelCount + 1 : levelCount);
	}

	AbstractLevelList CreateLevelList(LevelListID listID)
	{
		ParseQuery<ParseObject> levels = ParseObject.GetQuery(LEVEL_CLASS);
		switch (listID.Type)
		{
			case LevelType.Story:
				return new LevelListApp(LevelType.Story, STORY_LIST_PATH);
			case LevelType.LocalWorkshop:
				return new LevelListLocal(LevelType.LocalWorkshop, UserLevelsPath(), AbstractLevelList.LevelListSort.NewestFirst);
			case LevelType.AdminEdit:
				return new LevelListLocal(LevelType.AdminEdit, Application.persistentDataPath + "/", AbstractLevelList.LevelListSort.Alphabetical);
			case LevelType.OnlineLatest:
				// A competition's list holds the puzzles published in it.
				if (listID.Data != null && listID.Data.HasKeyString("competition"))
				{
					levels = levels.WhereEqualTo("Competition", listID.Data.GetString("competition"));
				}
				return new LevelListOnline(LevelType.OnlineLatest, levels.OrderByDescending("createdAt"), false, ONLINE_LIST_MAX, GetHideEndless());
			case LevelType.OnlinePopular:
				return new LevelListOnlinePopular(LevelType.OnlinePopular, false, ONLINE_LIST_MAX);
			case LevelType.OnlineSelf:
			case LevelType.OnlineUser:
				string userID = listID.Data != null && listID.Data.HasKeyString("user") ? listID.Data.GetString("user") : null;
				if (string.IsNullOrEmpty(userID))
				{
					return new LevelListOnlineKnownList(listID.Type, new List<string>(), null);
				}
				ParseUser current = ParseUser.CurrentUser;
				return new LevelListOnlineUser(listID.Type, userID, current != null && current.ObjectId == userID ? current : null);
			case LevelType.Favourites:
				return new LevelListOnlineKnownList(LevelType.Favourites, new List<string>(_favourites), Application.persistentDataPath + SaveLoadManager.FAVOURITES_SAVE_PATH);
			case LevelType.DailyChallenge:
				// The days' puzzles, today's first, as OnlineManager.GetDailyChallenge finds them; the
				// known list reads their attempt counts and keeps copies for the screen.
				return new LevelListOnlineKnownList(LevelType.DailyChallenge, new List<string>(), Application.persistentDataPath + SaveLoadManager.DAILYCHALLENGE_SAVE_PATH);
			case LevelType.AdminDailyChallenge:
				return new AdminDailyLevelList();
			case LevelType.AdminPalette:
				return new LevelListOnline(LevelType.AdminPalette, levels.WhereEqualTo("Palette", PlayerPrefs.GetString(SaveKeys.ADMIN_PALETTE_KEY)).OrderByDescending("createdAt"), false, ONLINE_LIST_MAX, GetHideEndless());
			case LevelType.AdminMoves:
				return new LevelListOnline(LevelType.AdminMoves, levels.WhereEqualTo("Moves", PlayerPrefs.GetInt(SaveKeys.ADMIN_MOVES_KEY)).OrderByDescending("createdAt"), false, ONLINE_LIST_MAX, GetHideEndless());
			case LevelType.AdminAllTime:
				return new LevelListOnline(LevelType.AdminAllTime, levels.OrderByDescending("Stars"), false, ONLINE_LIST_MAX, GetHideEndless());
			case LevelType.AdminQuality:
				return new LevelListOnline(LevelType.AdminQuality, levels.OrderByDescending("QualityAlg"), false, ONLINE_LIST_MAX, GetHideEndless());
			case LevelType.AdminReports:
				return new LevelListOnline(LevelType.AdminReports, levels.WhereGreaterThan("Reports", 0).OrderByDescending("Reports"), false, ONLINE_LIST_MAX);
			case LevelType.AdminEndless:
				return new LevelListOnline(LevelType.AdminEndless, levels.WhereExists("EndlessId").OrderByDescending("createdAt"), false, ONLINE_LIST_MAX, GetHideEndless());
			case LevelType.EndlessNormal:
				return new LevelListOnlineEndless(false);
			case LevelType.EndlessDifficult:
				return new LevelListOnlineEndless(true);
		}
		// Player lists (Username, Following) hold players, not puzzles.
		return null;
	}

	/// <summary>
	/// The daily list is rebuilt, since the day it reaches up to may have moved on; other lists
	/// only drop what they loaded.
	/// </summary>
	public void InvalidateLevelList(LevelListID levelListID)
	{
		AbstractLevelList list;
		if (levelListID == null || !_levelLists.TryGetValue(levelListID, out list))
		{
			return;
		}
		list.Invalidate();
		if (levelListID.Type == LevelType.DailyChallenge)
		{
			RemoveList(levelListID);
		}
	}

	void RemoveList(LevelListID levelListID)
	{
		AbstractLevelList list;
		if (_levelLists.TryGetValue(levelListID, out list))
		{
			list.EventLevelCountUpdated -= HandleListCountUpdated;
			_levelLists.Remove(levelListID);
		}
	}

	/// <summary>
	/// The workshop shows a blank "new puzzle" first, so its indices and total are one higher
	/// than its folder's.
	/// </summary>
	public int GetLevelIndex(LevelListID levelListID, LevelInfo level)
	{
		AbstractLevelList list = GetLevelList(levelListID);
		if (list == null)
		{
			return -1;
		}
		int index = list.GetLevelIndex(level);
		return index >= 0 && levelListID.Type == LevelType.LocalWorkshop ? index + 1 : index;
	}

	public LevelInfo[] GetLevels(LevelListID levelListID, int startIndex, int count, Action failedCallback = null)
	{
		AbstractLevelList list = GetLevelList(levelListID);
		if (list == null)
		{
			return new LevelInfo[count];
		}
		int start = levelListID.Type == LevelType.LocalWorkshop ? startIndex - 1 : startIndex;
		return list.GetLevels(start, count, SaveLoadManager.Instance, levelListID.Type, failedCallback);
	}

	public int GetTotal(LevelListID levelListID)
	{
		if (levelListID == null)
		{
			return 0;
		}
		switch (levelListID.Type)
		{
			case LevelType.Username:
				lock (_foundUsers)
				{
					return _foundUsers.Count;
				}
			case LevelType.Following:
				return GetNumFollowed();
		}
		AbstractLevelList list = GetLevelList(levelListID);
		if (list == null)
		{
			return 0;
		}
		return levelListID.Type == LevelType.LocalWorkshop ? list.GetTotal() + 1 : list.GetTotal();
	}

	public void ToggleHideEndless()
	{
		PlayerPrefsX.SetBool(SaveKeys.HIDE_ENDLESS_KEY, !GetHideEndless());
		// The online lists take the filter when built, so they are built again.
		foreach (LevelListID listID in _levelLists.Where(pair => pair.Value is LevelListOnline && !(pair.Value is LevelListOnlineKnownList)).Select(pair => pair.Key).ToList())
		{
			RemoveList(listID);
		}
	}

	/// <summary>
	/// Puzzles of the challenge mode stay out of the browsed lists unless an admin shows them.
	/// </summary>
	public bool GetHideEndless()
	{
		return PlayerPrefsX.GetBool(SaveKeys.HIDE_ENDLESS_KEY, true);
	}

	public void SetActiveAdminPalette(string palette)
	{
		PlayerPrefs.SetString(SaveKeys.ADMIN_PALETTE_KEY, palette);
		RemoveList(new LevelListID(LevelType.AdminPalette));
	}

	public void SetActiveAdminMoves(int moves)
	{
		PlayerPrefs.SetInt(SaveKeys.ADMIN_MOVES_KEY, moves);
		RemoveList(new LevelListID(LevelType.AdminMoves));
	}

	public LevelInfo GetNamedLevelFromApp(string levelName)
	{
		LevelListApp story = StoryList();
		return story == null ? null : story.GetNamedLevel(levelName);
	}

	// #################################################
	// WORKSHOP AND SAVED FILES

	public void SetLevelSavePosition(int index)
	{
		_levelSavePosition = index;
	}

	/// <summary>
	/// The workshop orders its files newest first by their write time. Keeping the position keeps
	/// the file's time, or for a new file takes the place recorded by SetLevelSavePosition.
	/// </summary>
	public void SaveUserLevelInfo(LevelInfo levelInfo, bool keepPosition)
	{
		LevelListID listID = new LevelListID(LevelType.LocalWorkshop);
		AbstractLevelList list = GetLevelList(listID);
		string path = LevelEncoder.GUIDToUserPath(levelInfo.GUID);

		DateTime? keepTime = null;
		if (keepPosition)
		{
			if (File.Exists(path))
			{
				keepTime = File.GetLastWriteTime(path);
			}
			else if (_levelSavePosition > 0 && _levelSavePosition < GetTotal(listID))
			{
				// Just newer than the puzzle now in that place, so it sorts in front of it.
				keepTime = list.GetLevelTimePosition(_levelSavePosition).AddMilliseconds(1);
			}
		}

		if (WriteLevel(levelInfo, path) && keepTime.HasValue)
		{
			File.SetLastWriteTime(path, keepTime.Value);
		}
		list.Invalidate();
		QueueTotal(listID);
	}

	public void SaveAdminEditInfo(LevelInfo levelInfo)
	{
		WriteLevel(levelInfo, LevelEncoder.GUIDToAdminEditPath(levelInfo.GUID));
		LevelListID listID = new LevelListID(LevelType.AdminEdit);
		AbstractLevelList list;
		if (_levelLists.TryGetValue(listID, out list))
		{
			list.Invalidate();
		}
		QueueTotal(listID);
	}

	/// <summary>
	/// May run on another thread (the favourites cache), so it touches only the file.
	/// </summary>
	public void SaveLocal(LevelInfo levelInfo, string directoryPath)
	{
		if (directoryPath == null)
		{
			return;
		}
		WriteLevel(levelInfo, LevelEncoder.GUIDToLocalPath(levelInfo.GUID, directoryPath));
	}

	/// <summary>
	/// A puzzle without tiles has no level code, so nothing is written for it.
	/// </summary>
	static bool WriteLevel(LevelInfo levelInfo, string path)
	{
		if (levelInfo == null || levelInfo.GUID == null || levelInfo.Tiles == null || levelInfo.Tiles.Count == 0)
		{
			return false;
		}
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllText(path, LevelEncoder.Encode(levelInfo));
		return true;
	}

	/// <summary>
	/// The copy, saved at once; in the workshop it is put right after the original.
	/// </summary>
	public LevelInfo SaveElementDuplicated(LevelListID levelListID, LevelInfo originalLevel, int originalIndex)
	{
		LevelInfo copy = levelListID.Type == LevelType.AdminEdit ? DuplicateAdminLevel(originalLevel) : DuplicateUserLevel(originalLevel);
		AbstractLevelList list = GetLevelList(levelListID);
		if (list != null)
		{
			list.Invalidate();
			// Only the workshop is ordered by save time; the copy, saved last, is first until moved.
			if (levelListID.Type == LevelType.LocalWorkshop && list.GetTotal() > originalIndex)
			{
				list.SaveLevelDuplicated(originalIndex);
			}
		}
		return copy;
	}

	public void SaveElementMoved(LevelListID levelListID, LevelInfo info, int index, bool forward)
	{
		AbstractLevelList list = GetLevelList(levelListID);
		if (list != null)
		{
			list.SaveLevelMoved(info, index, forward);
		}
	}

	public LevelInfo DuplicateUserLevel(LevelInfo levelInfo)
	{
		LevelInfo copy = CopyLevel(levelInfo, LevelType.LocalWorkshop);
		SaveUserLevelInfo(copy, false);
		return copy;
	}

	public LevelInfo DuplicateAdminLevel(LevelInfo levelInfo)
	{
		LevelInfo copy = CopyLevel(levelInfo, LevelType.AdminEdit);
		SaveAdminEditInfo(copy);
		return copy;
	}

	/// <summary>
	/// A new puzzle with a new GUID and the same tiles, palette and solution, through its level
	/// code.
	/// </summary>
	static LevelInfo CopyLevel(LevelInfo levelInfo, LevelType type)
	{
		LevelInfo copy = new LevelInfo(SaveLoadManager.GetGUID(), type);
		if (levelInfo.Tiles != null && levelInfo.Tiles.Count > 0)
		{
			LevelEncoder.Decode(LevelEncoder.Encode(levelInfo), copy);
		}
		else
		{
			copy.Palette = levelInfo.Palette;
			copy.Tiles = new List<TileInfo>();
		}
		copy.ReportLoadSuccess();
		return copy;
	}

	/// <summary>
	/// Removes the puzzle's file from the workshop, or from the admin folder.
	/// </summary>
	public void DeleteUserLevel(string guid)
	{
		string userPath = LevelEncoder.GUIDToUserPath(guid);
		string adminPath = LevelEncoder.GUIDToAdminEditPath(guid);
		LevelListID listID = new LevelListID(File.Exists(userPath) ? LevelType.LocalWorkshop : LevelType.AdminEdit);
		if (File.Exists(userPath))
		{
			File.Delete(userPath);
		}
		else if (File.Exists(adminPath))
		{
			File.Delete(adminPath);
		}
		AbstractLevelList list;
		if (_levelLists.TryGetValue(listID, out list))
		{
			list.Invalidate();
		}
		QueueTotal(listID);
	}

	public bool UserLevelExists(string guid)
	{
		return guid != null && File.Exists(LevelEncoder.GUIDToUserPath(guid));
	}

	public int GetNumPublished()
	{
		return PlayerPrefs.GetInt(SaveKeys.NUM_PUBLISHED_KEY);
	}

	public void ResetNumPublished()
	{
		PlayerPrefs.SetInt(SaveKeys.NUM_PUBLISHED_KEY, 0);
	}

	public void IncrementNumPublished()
	{
		PlayerPrefs.SetInt(SaveKeys.NUM_PUBLISHED_KEY, GetNumPublished() + 1);
	}
}
