/*
 * Tracks which ranks the player holds across the Story, Daily, Explore, Endless and Special rank
 * lists. The lists are RankListObject assets loaded lazily from Resources and kept in fields. Held
 * ranks, the selected rank and the active rank page are stored in PlayerPrefs. Granting a rank
 * through SetHasRank reports an achievement, selects the rank, marks it held, refreshes the online
 * stats and saves. Story ranks follow completed story pages, while Daily, Explore and Endless
 * ranks follow tier thresholds in RankConfig. A numeric encoding converts ranks to and from
 * numbers for online use: 1–9 Story, 11–19 Daily, 21–29 Explore, 31–39 Endless and 1001 Special.
 */
using System;
using UnityEngine;

public class RankSaveData
{
	/// <summary>
	/// Each list stays null until CheckRankListExists or SetRankList loads it from the Resources
	/// path that GetPathForRankPage gives.
	/// </summary>
	private RankListObject _rankListStory;
	private RankListObject _rankListDaily;
	private RankListObject _rankListExplore;
    private RankListObject _rankListEndless;
	private RankListObject _rankListSpecial;

	public RankSaveData()
	{
	}

	/// <summary>
	/// Walks page numbers from 1 and stops at the first page SaveLoadManager reports incomplete, so
	/// pages after a gap are not checked. Each complete page whose number equals an entry's Target,
	/// and whose rank is not yet held, is granted through SetHasRank.
	/// </summary>
	public void CheckRanksAtStart()
	{
		CheckRankListExists(RankPage.Special);

		for (int i = 1; ; i++)
		{
			if (!SaveLoadManager.Instance.GetStoryPageComplete(i))
			{
				break;
			}

			RankEntry entry;
			if (GetRankForStoryPage(i, out entry) && !GetHasRank(entry))
			{
				SetHasRank(entry);
			}
		}
	}

	/// <summary>
	/// Matches on both ID and RankTitle. The entries of all five lists are read directly, so they
	/// must already be loaded. When no list matches, Story is returned.
	/// </summary>
	public RankPage GetRankType(RankEntry rank)
	{
		if (ContainsRank(_rankListStory.RankEntries, rank))
		{
			return RankPage.Story;
		}
		if (ContainsRank(_rankListDaily.RankEntries, rank))
		{
			return RankPage.Daily;
		}
		if (ContainsRank(_rankListExplore.RankEntries, rank))
		{
			return RankPage.Explore;
		}
		if (ContainsRank(_rankListEndless.RankEntries, rank))
		{
			return RankPage.Endless;
		}
		if (ContainsRank(_rankListSpecial.RankEntries, rank))
		{
			return RankPage.Special;
		}

		return RankPage.Story;
	}

	private bool ContainsRank(RankEntry[] ranks, RankEntry rank)
	{
		return Array.Exists(ranks, entry => entry.ID == rank.ID && entry.RankTitle == rank.RankTitle);
	}

	// Rank List

	public RankListObject GetRankList(RankPage rankPage)
	{
		CheckRankListExists(rankPage);

		return GetRankListObject(rankPage);
	}

	/// <summary>
	/// Finds the entry whose Target equals the page number; if none matches, it returns false with
	/// a default RankEntry.
	/// </summary>
	public bool GetRankForStoryPage(int pageNumber, out RankEntry entry)
	{
		CheckRankListExists(RankPage.Story);

		RankEntry[] entries = _rankListStory.RankEntries;
		int length = entries.Length;
		for (int i = 0; i < length; ++i)
		{
			RankEntry rankEntry = entries[i];
			if (rankEntry.Target == pageNumber)
			{
				entry = rankEntry;
				return true;
			}
		}

		entry = new RankEntry();
		return false;
	}

	/// <summary>
	/// On the Story page, GetHighestStoryRank's count of held ranks is used as an online number: 3
	/// gives story entry [2], and 0 gives null. Daily, Explore and Endless use their tier-based
	/// highest rank. A null story result stays null because the other branches don't match Story,
	/// and the Special page always yields null.
	/// </summary>
	public RankEntry? GetActiveRank()
	{
		RankEntry? rank = null;

		RankPage activeRankPage = GetActiveRankPage();
		if (activeRankPage == RankPage.Story)
		{
            rank = SaveLoadManager.Instance.GetOnlineRankFromNumber(GetHighestStoryRank());
        }

        if (rank == null)
        {
            if (activeRankPage == RankPage.Daily)
            {
                rank = GetHighestDailyRank();
            }
            else if (activeRankPage == RankPage.Explore)
            {
                rank = GetHighestExploreRank();
            }
            else if (activeRankPage == RankPage.Endless)
            {
                rank = GetHighestEndlessRank();
            }
        }

		return rank;
	}

	public void SaveActiveRankPage(RankPage rankPage)
	{
		int rankPageInt = (int)rankPage;
		PlayerPrefs.SetInt(SaveKeys.ACTIVE_RANK_PAGE_KEY, rankPageInt);

        // Refreshes the online stats right away so the new active page is reflected.
        SingletonPrefab<OnlineManager>.Instance.SetMyStats();
    }

	/// <summary>
	/// A saved page always wins. Otherwise the first of Story, Daily, Explore and Endless with a
	/// highest rank is chosen, with Story as the final fallback. The computed choice is not stored,
	/// so it is recomputed on each call.
	/// </summary>
	public RankPage GetActiveRankPage()
	{
		if (PlayerPrefs.HasKey(SaveKeys.ACTIVE_RANK_PAGE_KEY))
		{
			int rankPageInt = PlayerPrefs.GetInt(SaveKeys.ACTIVE_RANK_PAGE_KEY);
			return (RankPage)rankPageInt;
		}

		RankPage activeRank = RankPage.Story;

		RankEntry? highestRank = SaveLoadManager.Instance.GetHighestStoryRank();
		if (highestRank == null)
		{
			activeRank = RankPage.Daily;
			highestRank = GetHighestDailyRank();
		}

		if (highestRank == null)
		{
			activeRank = RankPage.Explore;
			highestRank = GetHighestExploreRank();
		}

        if (highestRank == null)
        {
            activeRank = RankPage.Endless;
            highestRank = GetHighestEndlessRank();
        }

        if (highestRank == null)
		{
			activeRank = RankPage.Story;
		}

		return activeRank;
	}

	/// <summary>
	/// The index is a zero-based array position, not a page number; an index at or past the list's
	/// end gives a default RankEntry.
	/// </summary>
	public void GetRankForDailyPage(int index, out RankEntry entry)
	{
		CheckRankListExists(RankPage.Daily);

		if(_rankListDaily == null || _rankListDaily.RankEntries == null || _rankListDaily.RankEntries.Length <= index)
		{
			entry = new RankEntry();
			return;
		}
		entry = _rankListDaily.RankEntries[index];

	}

	public void GetRankForExplorePage(int index, out RankEntry entry)
	{
		CheckRankListExists(RankPage.Explore);

        if (_rankListExplore == null || _rankListExplore.RankEntries == null || _rankListExplore.RankEntries.Length <= index)
        {
            entry = new RankEntry();
            return;
        }
        entry = _rankListExplore.RankEntries[index];
    }

    public void GetRankForEndlessPage(int index, out RankEntry entry)
    {
        CheckRankListExists(RankPage.Endless);

        if (_rankListEndless == null || _rankListEndless.RankEntries == null || _rankListEndless.RankEntries.Length <= index)
        {
            entry = new RankEntry();
            return;
        }
        entry = _rankListEndless.RankEntries[index];
    }

    public void SendAllRanksAsAchievements()
	{
		_SendAllRanksAsAchievement(RankPage.Story);
		_SendAllRanksAsAchievement(RankPage.Daily);
		_SendAllRanksAsAchievement(RankPage.Explore);
		_SendAllRanksAsAchievement(RankPage.Endless);
	}

	/// <summary>
	/// i runs from 1 to 9. Story looks i up as a page Target, while Daily, Explore and Endless use
	/// i directly as an array index, and an index at or past the list end yields a default entry.
	/// The achievement is looked up with the same page and i.
	/// </summary>
	private void _SendAllRanksAsAchievement(RankPage page)
	{
		const int numRanks = 9;
		for (int i = 1; i <= numRanks; i++)
		{
			RankEntry entry = new RankEntry();
			switch (page)
			{
				case RankPage.Story:
					GetRankForStoryPage(i, out entry);
					break;
				case RankPage.Daily:
					GetRankForDailyPage(i, out entry);
					break;
				case RankPage.Explore:
					GetRankForExplorePage(i, out entry);
					break;
                case RankPage.Endless:
                    GetRankForEndlessPage(i, out entry);
                    break;
            }

            if (GetHasRank(entry))
			{
				AchievementM.AchievementInfoEntry achievementEntry = AchievementList.GetAchievementForPage(page, i);
				if (achievementEntry != null)
				{
					AuthServicesManager.Instance.AchievementManager.AchievementProgress(achievementEntry, true, 100f);
				}
			}
		}
	}

	// Has rank

	public bool GetHasRank(RankEntry entry)
	{
		// The key is HAS_RANK_KEY followed by the rank ID; an unset key reads 0, which means not
		// held.
		bool hasRankInt = PlayerPrefs.GetInt(SaveKeys.HAS_RANK_KEY + entry.ID) > 0;
		return hasRankInt;
	}

	/// <summary>
	/// Order: report the achievement, make this rank the selected one, mark it held, refresh online
	/// stats, then save everything.
	/// </summary>
	public void SetHasRank(RankEntry entry)
	{
		SendAchievementForRank(entry);

		SetSelectedRankID(entry.ID);
		PlayerPrefs.SetInt(SaveKeys.HAS_RANK_KEY + entry.ID, 1);

        SingletonPrefab<OnlineManager>.Instance.SetMyStats();

        PlayerPrefs.Save();
    }

	private void SendAchievementForRank(RankEntry entry)
	{
		// The achievement number is the rank's position in its list plus one; for example, the
		// third Daily entry reports (Daily, 3). Special ranks leave ranks null, so they report
		// nothing.
		RankPage rankOfRank = GetRankType(entry);
		RankEntry[] ranks = null;
		switch (rankOfRank)
		{
			case RankPage.Story:
				ranks = _rankListStory.RankEntries;
				break;
			case RankPage.Daily:
				ranks = _rankListDaily.RankEntries;
				break;
			case RankPage.Explore:
				ranks = _rankListExplore.RankEntries;
				break;
            case RankPage.Endless:
                ranks = _rankListEndless.RankEntries;
                break;
            case RankPage.Special:
				break;
			default:
				break;
		}

		if (ranks != null)
		{
			int indexOf = -1;
            var count = ranks.Length;
            for (int i = 0; i < count; i++)
            {
				if (ranks[i].ID == entry.ID)
				{
					indexOf = i;
					break;
				}
			}

			if (indexOf >= 0)
			{
				AchievementM.AchievementInfoEntry achievementEntry = AchievementList.GetAchievementForPage(rankOfRank, indexOf + 1);
				if (achievementEntry != null)
				{
					AuthServicesManager.Instance.AchievementManager.AchievementProgress(achievementEntry, true, 100f);
				}
			}
		}
	}

	// Selected rank

	public string GetSelectedRankID()
	{
		// Returns the saved ID when present. Otherwise it takes the story entry at the index
		// GetHighestStoryRank returns and stores that ID as the selection without calling Save. It
		// returns null when that index is -1, meaning the story list isn't loaded.
		if (PlayerPrefs.HasKey(SaveKeys.RANK_SELECTED_KEY) && PlayerPrefs.GetString(SaveKeys.RANK_SELECTED_KEY) != null)
		{
			return PlayerPrefs.GetString(SaveKeys.RANK_SELECTED_KEY);
		}

		int storyRank = GetHighestStoryRank();
		if (storyRank >= 0)
		{
			RankListObject listObject = SaveLoadManager.Instance.GetRankList(RankPage.Story);
			string id = listObject.RankEntries[storyRank].ID;
			PlayerPrefs.SetString(SaveKeys.RANK_SELECTED_KEY, id);
			return id;
		}

		return null;
	}

	public void SetSelectedRankID(string id)
	{
		PlayerPrefs.SetString(SaveKeys.RANK_SELECTED_KEY, id);
	}

	/// <summary>
	/// Loads a list only when its field is null, so repeated calls reuse the loaded asset.
	/// </summary>
	private void CheckRankListExists(RankPage page)
	{
		if (GetRankListObject(page) == null)
		{
			SetRankList(page);
		}
	}

	private string GetPathForRankPage(RankPage page)
	{
		switch (page)
		{
			case RankPage.Story:
				return SaveKeys.RANKS_STORY_PATH;
			case RankPage.Special:
				return SaveKeys.RANKS_SPECIAL_PATH;
			case RankPage.Daily:
				return SaveKeys.RANKS_DAILY_PATH;
			case RankPage.Explore:
				return SaveKeys.RANKS_EXPLORE_PATH;
			case RankPage.Endless:
				return SaveKeys.RANKS_ENDLESS_PATH;

			default:
				return SaveKeys.RANKS_STORY_PATH;
		}
	}

	/// <summary>
	/// An unknown page falls back to the Story field, matching GetPathForRankPage's default path.
	/// </summary>
	private RankListObject GetRankListObject(RankPage page)
	{
		switch (page)
		{
			case RankPage.Story:
				return _rankListStory;
			case RankPage.Special:
				return _rankListSpecial;
			case RankPage.Daily:
				return _rankListDaily;
			case RankPage.Explore:
				return _rankListExplore;
            case RankPage.Endless:
                return _rankListEndless;

            default:
				return _rankListStory;
		}
	}

	private void SetRankList(RankPage page)
	{
		if (page == RankPage.Story)
		{
			_rankListStory = Resources.Load<RankListObject>(GetPathForRankPage(page));
		}
		else if (page == RankPage.Daily)
		{
			_rankListDaily = Resources.Load<RankListObject>(GetPathForRankPage(page));
		}
		else if (page == RankPage.Explore)
		{
			_rankListExplore = Resources.Load<RankListObject>(GetPathForRankPage(page));
		}
        else if (page == RankPage.Endless)
        {
            _rankListEndless = Resources.Load<RankListObject>(GetPathForRankPage(page));
        }
        else
        {
			// Any page not matched above, including unknown values, is loaded into the Special
			// field.
			_rankListSpecial = Resources.Load<RankListObject>(GetPathForRankPage(page));
		}
	}

	/// <summary>
	/// Decoding works by subtracting 10 per category: 23 becomes 13, then 3, giving explore entry
	/// [2]. Zero, negatives, exact multiples of 10 and values from 40 upward give null, and 1001
	/// gives the first Special entry. All lists are loaded before the range checks.
	/// </summary>
	public RankEntry? GetOnlineRankFromNumber(int number)
	{
		RankListObject storyList = GetRankList(RankPage.Story);
		RankListObject dailyList = GetRankList(RankPage.Daily);
		RankListObject exploreList = GetRankList(RankPage.Explore);
		RankListObject endlessList = GetRankList(RankPage.Endless);

        if (number <= 0)
		{
			return null;
		}

		if (number == 1001)
		{
			return GetRankList(RankPage.Special).RankEntries[0];
		}

		if(number < 10)
		{
			return storyList.RankEntries[number - 1];
		}
		number -= 10;

		if (number <= 0)
		{
			return null;
		}

		if(number < 10)
		{
			return dailyList.RankEntries[number - 1];
		}
		number -= 10;

		if (number <= 0)
		{
			return null;
		}

		if (number < 10)
		{
			return exploreList.RankEntries[number - 1];
		}
		number -= 10;

		if (number <= 0)
		{
			return null;
		}

        if (number < 10)
        {
            return endlessList.RankEntries[number - 1];
        }

        return null;
	}

	/// <summary>
	/// Reverses GetOnlineRankFromNumber by matching on ID, checking Story, then Daily, Explore,
	/// Endless and finally the first Special entry. For example, Daily index 4 gives 15. It returns
	/// 0 for a null or unmatched rank.
	/// </summary>
	public int GetNumberFromOnlineRank(RankEntry? optRank)
	{
		if (optRank.HasValue)
		{
			RankEntry rank = optRank.Value;
			RankListObject storyList = GetRankList(RankPage.Story);
			RankListObject dailyList = GetRankList(RankPage.Daily);
			RankListObject exploreList = GetRankList(RankPage.Explore);
            RankListObject endlessList = GetRankList(RankPage.Endless);
            RankListObject specialList = GetRankList(RankPage.Special);

            int length = storyList.RankEntries.Length;
			for (int i = 0; i < length; i++)
			{
				if (storyList.RankEntries[i].ID == rank.ID)
				{
					return i + 1;
				}
			}

			length = dailyList.RankEntries.Length;
			for (int i = 0; i < length; i++)
			{
				if (dailyList.RankEntries[i].ID == rank.ID)
				{
					return i + 11;
				}
			}

			length = exploreList.RankEntries.Length;
			for (int i = 0; i < length; i++)
			{
				if (exploreList.RankEntries[i].ID == rank.ID)
				{
					return i + 21;
				}
			}

			length = endlessList.RankEntries.Length;
			for (int i = 0; i < length; i++)
			{
				if (endlessList.RankEntries[i].ID == rank.ID)
				{
					return i + 31;
				}
			}

			if (specialList.RankEntries[0].ID == rank.ID)
			{
				return 1001;
			}
		}

		return 0;
	}

	/// <summary>
	/// Returns the index of the first unheld story rank, which equals the number of consecutively
	/// held ranks from the start, or the list length when all are held. It returns -1 when the list
	/// isn't loaded, since this call never loads it.
	/// </summary>
	public int GetHighestStoryRank()
	{
		RankListObject listObject = GetRankListObject(RankPage.Story);
		if (listObject != null && listObject.RankEntries != null)
		{
			int numberOfLevels = listObject.RankEntries.Length;
			for (int i = 0; i < numberOfLevels; i++)
			{
				if (!GetHasRank(listObject.RankEntries[i]))
				{
					return i;
				}
			}
			return numberOfLevels;
		}
		return -1;
	}

	/// <summary>
	/// Special and any other page give null.
	/// </summary>
	public RankEntry? GetHighestRankForPage(RankPage page)
	{
		switch (page)
		{
			case RankPage.Story:
				return SaveLoadManager.Instance.GetHighestStoryRank();

			case RankPage.Daily:
				return GetHighestDailyRank();

			case RankPage.Explore:
				return GetHighestExploreRank();

            case RankPage.Endless:
                return GetHighestEndlessRank();
		}

		return null;
	}

	// Highest rank per category
	public RankEntry? GetHighestDailyRank()
	{
		int numberCompleted = SaveLoadManager.Instance.GetLevelsComplete(LevelType.DailyChallenge);
		int index = -1;
		for (int i = 0; i < RankConfig.DAILY_TIERS.Length; i++)
		{
			if (numberCompleted >= RankConfig.DAILY_TIERS[i])
			{
				index = i;
			}
		}

		if (index > -1)
		{
			if (_rankListDaily == null)
			{
				SetRankList(RankPage.Daily);
			}

			return _rankListDaily.RankEntries[index];
		}

		return null;
	}

	public RankEntry? GetHighestExploreRank()
	{
		// Explore tiers count completed OnlineUser levels.
		int numberCompleted = SaveLoadManager.Instance.GetLevelsComplete(LevelType.OnlineUser);
		int index = -1;
		for (int i = 0; i < RankConfig.EXPLORE_TIERS.Length; i++)
		{
			if (numberCompleted >= RankConfig.EXPLORE_TIERS[i])
			{
				index = i;
			}
		}

		if (index > -1)
		{
			if (_rankListExplore == null)
			{
				SetRankList(RankPage.Explore);
			}

			return _rankListExplore.RankEntries[index];
		}

		return null;
	}

    public RankEntry? GetHighestEndlessRank()
    {
        // Endless tiers use the highest streak rather than a completion count.
        int streakValue = SaveLoadManager.Instance.EndlessSaveData().GetHighestStreak();
        int index = -1;
        for (int i = 0; i < RankConfig.ENDLESS_TIERS.Length; i++)
        {
            if (streakValue >= RankConfig.ENDLESS_TIERS[i])
            {
                index = i;
            }
        }

        if (index > -1)
        {
            if (_rankListEndless == null)
            {
                SetRankList(RankPage.Endless);
            }

            return _rankListEndless.RankEntries[index];
        }

        return null;
    }

    public bool CheckForExploreRanks(out RankEntry? rankEntry)
	{
		// Counts OnlineLatest completions, whereas GetHighestExploreRank counts OnlineUser
		// completions.
		int numberCompleted = SaveLoadManager.Instance.GetLevelsComplete(LevelType.OnlineLatest);
		return CheckForExtraRank(numberCompleted, 0, RankConfig.EXPLORE_TIERS, RankPage.Explore, out rankEntry);
	}

    public bool CheckForEndlessRanks(out RankEntry? rankEntry)
    {
        int numberCompleted = SaveLoadManager.Instance.EndlessSaveData().GetHighestStreak();
        return CheckForExtraRank(numberCompleted, 0, RankConfig.ENDLESS_TIERS, RankPage.Endless, out rankEntry);
    }

    /// <summary>
    /// Scans tiers from index 8 down to 0 and returns the highest reached tier whose rank isn't
    /// held yet. For example, a player who reaches tiers 0 to 4 at once is offered tier 4 first,
    /// and the lower tiers on later calls. The tiers array needs at least 9 values, and the list at
    /// least startIndex + 9 entries.
    /// </summary>
    private bool CheckForExtraRank(int value, int startIndex, int[] tiers, RankPage page, out RankEntry? rankEntry)
	{
		RankListObject list = GetRankListObject(page);
		if (list == null)
		{
			SetRankList(page);
			list = GetRankListObject(page);
		}

		const int numberOfLevels = 9;
		for (int i = numberOfLevels - 1; i >= 0; i--)
		{
			if (value >= tiers[i] && !GetHasRank(list.RankEntries[startIndex + i]))
			{
				rankEntry = list.RankEntries[startIndex + i];
				return true;
			}
		}

		rankEntry = null;
		return false;
	}


}
