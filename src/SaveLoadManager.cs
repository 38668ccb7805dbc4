/*
 * Acts as the single access point for saved game state. It owns one instance of each save-data
 * object, all built in Awake, and most public methods pass straight through to one of them. Some
 * answers are overridden by CodeManager or AdminSettings before stored data is consulted, and
 * several small flags and the play-time total go directly through PlayerPrefs. Update polls the
 * level, gift, player and endless data every frame. Credit grants and gifts that may arrive from
 * other threads are parked in fields and applied later from Update, on the thread captured in
 * Awake.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using I2.Loc;

public class SaveLoadManager : SingletonBehaviour<SaveLoadManager> {
	/// <summary>
	/// Each is created once in Awake, and the public methods below forward to these instances.
	/// </summary>
	PlayerSaveData _playerSaveData;
	ScoreSaveData _scoreSaveData;
	SettingsSaveData _settingsSaveData;
	TutorialSaveData _tutorialSaveData;
	RankSaveData _rankSaveData;
	ABTestSaveData _ABTestSaveData;
	LevelSaveData _levelSaveData;
	EndlessSaveData _endlessSaveData;

	/// <summary>
	/// The thread that ran Awake. AddCredits, UserLevelExists and OnMainThread compare the current
	/// thread against it.
	/// </summary>
	System.Threading.Thread _mainThread;

	/// <summary>
	/// Hint count set by AddGift and applied by UpdateGifts on the next frame. It is assigned, not
	/// summed, so a second AddGift before that frame replaces the first value.
	/// </summary>
	int _giftedCreditsOnNextThread = 0;
	/// <summary>
	/// Set by AddGiftFullGame and consumed once by UpdateGifts.
	/// </summary>
	bool _giftedFullGameOnNextThread = false;
	/// <summary>
	/// Credits granted off the main thread. They are summed with Interlocked.Add and drained by
	/// UpdateGifts with Interlocked.Exchange.
	/// </summary>
	int _addCreditsOnMainThread = 0;

	// #################################################
	// INIT

	public static readonly string USER_LEVELS_SAVE_PATH = "/UserLevels/";
	public static readonly string FAVOURITES_SAVE_PATH = "/Favourites/";
	public static readonly string DAILYCHALLENGE_SAVE_PATH = "/DailyChallenge/";

	/// <summary>
	/// Raised again from the level save data's own count event, so listeners can subscribe here
	/// instead of to the data object.
	/// </summary>
	public delegate void LevelCountEvent(LevelListID listID, int count);
	public event LevelCountEvent EventLevelCountUpdated;

	/// <summary>
	/// The thread is captured first, so every later step already has it set. Events are hooked only
	/// after _levelSaveData exists, and base.Awake runs once every save-data object is built.
	/// </summary>
	protected override void Awake() {
		_mainThread = System.Threading.Thread.CurrentThread;
		_playerSaveData = new PlayerSaveData();
		_scoreSaveData = new ScoreSaveData();
		_settingsSaveData = new SettingsSaveData();
		_tutorialSaveData = new TutorialSaveData();
		_rankSaveData = new RankSaveData();
		_ABTestSaveData = new ABTestSaveData();
		_levelSaveData = new LevelSaveData();
		_endlessSaveData = new EndlessSaveData();
		_ABTestSaveData.CheckDefaults();
		GameTimerStart();
		_levelSaveData.Init();
		_playerSaveData.Init();
		RegisterEvents();
		_rankSaveData.CheckRanksAtStart();
		base.Awake();
	}

	/// <summary>
	/// Removes the handler added in Awake, so the level data no longer calls back into a destroyed
	/// manager.
	/// </summary>
	protected override void OnDestroy() {
		UnregisterEvents();
		base.OnDestroy();
	}

	/// <summary>
	/// Per-frame upkeep: level list polling, then deferred gifts and credits, then player and
	/// endless data.
	/// </summary>
	public void Update() {
		UpdateLevels();
		UpdateGifts();
		UpdatePlayer();
		UpdateEndless();
	}

	// #################################################
	// PLAYER DATA 
	public ABTestSaveData ABData() {
		return _ABTestSaveData;
	}

	void UpdatePlayer() {
		_playerSaveData.UpdatePlayer();
	}

	public void SetSeenApology(bool seen) {
		_playerSaveData.SetSeenApology(seen);
	}

	public bool SeenApology() {
		return _playerSaveData.SeenApology();
	}

	public void SaveOldData(string username, string userid) {
		_playerSaveData.SaveOldData(username, userid);
	}

	public string GetOldUsername() {
		return _playerSaveData.GetOldUsername();
	}

	public string GetOldUserId() {
		return _playerSaveData.GetOldUserId();
	}

	public bool HasPlayedBefore() {
		return _playerSaveData.HasPlayedBefore();
	}

	public void SetGameLaunched() {
		_playerSaveData.SetGameLaunched();
	}

	public bool IsAccountRegistered() {
		return _playerSaveData.IsAccountRegistered();
	}

	public void SetRegisteredAccount(bool registered) {
		_playerSaveData.SetRegisteredAccount(registered);
	}

	public void SetTempPassword(string password) {
		_playerSaveData.SetTempPassword(password);
	}

	public string GetTempPassword() {
		return _playerSaveData.GetTempPassword();
	}
	// Full game
	public bool IsFullGameUnlocked() {
		// CodeManager is null-checked only here; the other CodeManager lookups in this class need
		// the instance to exist. A code unlock or admin status reports the game as unlocked
		// without touching the saved flag.
		if (CodeManager.Instance != null && CodeManager.Instance.CodeLevelsUnlocked()) return true;
		if (AdminSettings.GetIsAdmin()) return true;
		return _playerSaveData.IsFullGameUnlocked();
	}

	public void UnlockFullGame() {
		_playerSaveData.UnlockFullGame();
	}

	public bool SpecialTierUnlocked(int tier) {
		// A paid-for code unlocks every tier, whatever the saved tiers are.
		if (CodeManager.Instance.CodeIsPaidFor()) return true;
		return _playerSaveData.SpecialTierUnlocked(tier);
	}

	public void UnlockPaletteTier(int tier) {
		_playerSaveData.UnlockPaletteTier(tier);
	}

	// Hints: Credit system used when using hints
	public int GetCredits() {
		// A paid-for code reports a fixed 10, ignoring the stored credit balance.
		if (CodeManager.Instance.CodeIsPaidFor()) return 10;
		return _playerSaveData.GetCredits();
	}

	public void CreditsPurchased(int credits, HintArrivalType arrival, LevelInfo levelInfo) {
		AddCredits(credits);
		// Both managers are optional here, so a purchase still adds credits when either one is
		// absent.
		if (AdvertManager.Instance != null) AdvertManager.Instance.DidMakePurchase();
		if (AnalyticsManager.Instance != null) AnalyticsManager.Instance.HintsPurchased(credits, arrival, levelInfo);
	}

	public void CreditsAdWatched(int credits, HintArrivalType arrival, LevelInfo levelInfo) {
		AddCredits(credits);
		if (AnalyticsManager.Instance != null) AnalyticsManager.Instance.HintsAdWatched(credits, arrival, levelInfo);
	}

	public void AddCredits(int credits) {
		// Off the main thread the amount is only queued. UpdateGifts later calls this method again
		// from the main thread, which takes the save-data branch. Example: a background callback
		// adding 5 raises the pending total to 5, and the next frame applies 5.
		if (!_mainThread.Equals(System.Threading.Thread.CurrentThread)) {
			System.Threading.Interlocked.Add(ref _addCreditsOnMainThread, credits);
		} else {
			_playerSaveData.AddCredits(credits);
		}
	}

	public void RemoveCredits(int credits) {
		// Nothing is removed when GetCredits reports -1.
		if (GetCredits() == -1) return;
		_playerSaveData.RemoveCredits(credits);
	}

	public int GetNumHintsForLevel(string guid) {
		return _playerSaveData.GetNumHintsForLevel(guid);
	}

	public void SaveHintsForLevel(string guid, int hints) {
		_playerSaveData.SaveHintsForLevel(guid, hints);
	}

	public int HasPurchasedHints() {
		return _playerSaveData.HasPurchasedHints();
	}

	public void IncHasPurchasedHints() {
		_playerSaveData.IncHasPurchasedHints();
	}

	public int HasWatchedAdHints() {
		return _playerSaveData.HasWatchedAdHints();
	}

	public void IncHasWatchedAdHints() {
		_playerSaveData.IncHasWatchedAdHints();
	}

	public int HasPublishStarted() {
		return _playerSaveData.HasPublishStarted();
	}

	public int HasSharedURL() {
		return _playerSaveData.HasSharedURL();
	}

	public void IncHasPublishStarted() {
		_playerSaveData.IncHasPublishStarted();
	}

	public void IncHasSharedURL() {
		_playerSaveData.IncHasSharedURL();
	}

	public bool HasReviewed() {
		// A code that hides review prompts makes the player count as having reviewed.
		if (CodeManager.Instance.CodeHideReview()) return true;
		return _playerSaveData.HasReviewed();
	}

	public int NumTimesSeenRatingPopup() {
		// Under the same code, a fixed 100 replaces the stored popup count.
		if (CodeManager.Instance.CodeHideReview()) return 100;
		return _playerSaveData.NumTimesSeenRatingPopup();
	}

	public void IncrementNumRatingsSeen() {
		_playerSaveData.IncrementNumRatingsSeen();
	}

	public void SetHasReviewed() {
		_playerSaveData.SetHasReviewed();
	}

	public int GetLastFavouritesCount() {
		return _playerSaveData.GetLastFavouritesCount();
	}

	public void SetLastFavouriteCount(int favourites) {
		_playerSaveData.SetLastFavouriteCount(favourites);
	}

	public int GetLastDailyCount() {
		return _playerSaveData.GetLastDailyCount();
	}

	public void SetLastDailyCount(int favourites) {
		_playerSaveData.SetLastDailyCount(favourites);
	}

	public DateTime GetLastAdPromptSeenTime() {
		return _playerSaveData.GetLastAdPromptSeenTime();
	}

	public void SetAdPromptSeenTime() {
		_playerSaveData.SetAdPromptSeenTime();
	}

	// #################################################
	// LEVEL DATA
	public void UnlockAllLevels() {
		_scoreSaveData.UnlockAllLevels();
	}

	public bool AllLevelsUnlocked() {
		// Code-unlocked levels count as all unlocked, even when the score data's flag is false.
		if (CodeManager.Instance.CodeLevelsUnlocked()) return true;
		return _scoreSaveData.AllLevelsUnlocked();
	}

	public void SetScoreFor(string guid, int score) {
		_scoreSaveData.SetScoreFor(guid, score);
	}

	public int BestScoreFor(string guid) {
		return _scoreSaveData.BestScoreFor(guid);
	}

	public int ScoreBadgeForGUID(string guid, int moveTarget) {
		return _scoreSaveData.ScoreBadgeForGUID(guid, moveTarget);
	}

	public int ScoreBadgeForCount(int taken, int moveTarget) {
		return _scoreSaveData.ScoreBadgeForCount(taken, moveTarget);
	}

	// #################################################
	// SETTINGS
	public void SaveVolume(float volume) {
		_settingsSaveData.SaveVolume(volume);
	}

	public float GetVolume() {
		// Returns 1 (full volume) if the settings object does not exist yet.
		return _settingsSaveData == null ? 1f : _settingsSaveData.GetVolume();
	}

	public void SaveLowPowerMode(bool on) {
		_settingsSaveData.SaveLowPowerMode(on);
	}

	public bool GetLowPowerMode() {
		return _settingsSaveData.GetLowPowerMode();
	}

	public void SaveColourBlindMode(bool on) {
		_settingsSaveData.SaveColourBlindMode(on);
	}

	public bool GetColourBlindMode() {
		// Returns false if the settings object does not exist yet.
		return _settingsSaveData == null ? false : _settingsSaveData.GetColourBlindMode();
	}

	public void SavePlayMusicInLevel(bool on) {
		// Passes the flag unchanged to the disable-music setter.
		_settingsSaveData.SaveDisableMusicInLevel(on);
	}

	public bool GetDisableMusicInLevel() {
		return _settingsSaveData.GetDisableMusicInLevel();
	}
	// #################################################
	// TUTORIAL 
	public void SetTutorialSectionSeen(TutorialSection section) {
		_tutorialSaveData.SetTutorialSectionSeen(section);
	}

	public void ResetTutorialSeen(TutorialSection section) {
		_tutorialSaveData.ResetTutorialSeen(section);
	}

	public void ResetAllTutorialSeen() {
		_tutorialSaveData.ResetAllTutorialSeen();
	}

	public bool TutorialSectionSeen(TutorialSection section) {
		// Reads as unseen if the tutorial data has not been created yet.
		if (_tutorialSaveData == null) return false;
		return _tutorialSaveData.TutorialSectionSeen(section);
	}

	// #################################################
	// RANKS 

	public RankListObject GetRankList(RankPage rankPage) {
		return _rankSaveData.GetRankList(rankPage);
	}

	public RankPage GetRankType(RankEntry rank) {
		return _rankSaveData.GetRankType(rank);
	}

	public bool GetRankForStoryPage(int pageNumber, out RankEntry entry) {
		return _rankSaveData.GetRankForStoryPage(pageNumber, out entry);
	}

	public void GetRankForDailyPage(int index, out RankEntry entry) {
		_rankSaveData.GetRankForDailyPage(index, out entry);
	}

	public void GetRankForEndlessPage(int index, out RankEntry entry) {
		_rankSaveData.GetRankForEndlessPage(index, out entry);
	}

	public void SaveActiveRankPage(RankPage rankPage) {
		_rankSaveData.SaveActiveRankPage(rankPage);
	}

	public RankEntry? GetOnlineRankFromNumber(int number) {
		return _rankSaveData.GetOnlineRankFromNumber(number);
	}

	public int GetNumberFromOnlineRank(RankEntry? optRank) {
		return _rankSaveData.GetNumberFromOnlineRank(optRank);
	}

	public bool GetHasRank(RankEntry entry) {
		return _rankSaveData.GetHasRank(entry);
	}

	public void SetHasRank(RankEntry entry) {
		_rankSaveData.SetHasRank(entry);
	}

	public string GetSelectedRankID() {
		return _rankSaveData.GetSelectedRankID();
	}

	public void SetSelectedRankID(string id) {
		_rankSaveData.SetSelectedRankID(id);
	}

	public RankEntry? GetHighestStoryRank() {
		// The stored highest story rank is a number, which is turned into an entry through
		// GetOnlineRankFromNumber.
		return GetOnlineRankFromNumber(_rankSaveData.GetHighestStoryRank());
	}

	public RankEntry? GetActiveRank() {
		RankEntry? activeRank = _rankSaveData.GetActiveRank();
		return activeRank;
	}

	public RankPage GetActiveRankPage() {
		return _rankSaveData.GetActiveRankPage();
	}

	public RankEntry? GetHighestRankForPage(RankPage page) {
		return _rankSaveData.GetHighestRankForPage(page);
	}

	public RankEntry? GetHighestDailyRank() {
		return _rankSaveData.GetHighestDailyRank();
	}

	public RankEntry? GetHighestExploreRank() {
		return _rankSaveData.GetHighestExploreRank();
	}

	public RankEntry? GetHighestEndlessRank() {
		return _rankSaveData.GetHighestEndlessRank();
	}

	public bool CheckForExploreRanks(out RankEntry? rankEntry) {
		return _rankSaveData.CheckForExploreRanks(out rankEntry);
	}

	public bool CheckForEndlessRanks(out RankEntry? rankEntry) {
		return _rankSaveData.CheckForEndlessRanks(out rankEntry);
	}

	public void SendAllRanksAsAchievements() {
		_rankSaveData.SendAllRanksAsAchievements();
	}

	// #################################################
	// GIFTING
	public void AddGift(int hints) {
		_giftedCreditsOnNextThread = hints;
	}

	public void AddGiftFullGame() {
		_giftedFullGameOnNextThread = true;
	}

	private void UpdateGifts() {
		// Applies everything deferred to the main thread: pending A/B test updates, credits queued
		// by AddCredits on other threads, a gifted hint count, and a gifted full-game unlock. The
		// pending-credit check reads without a lock. The Exchange call takes the whole total at
		// that moment and resets it to 0, so any Interlocked.Add that races with it is counted
		// either in this drain or in the next.
		if (_ABTestSaveData.WaitingForMainThread) {
			_ABTestSaveData.UpdateOnMainThread();
		}
		if (_addCreditsOnMainThread > 0) {
			int credits = System.Threading.Interlocked.Exchange(ref _addCreditsOnMainThread, 0);
			AddCredits(credits);
		}
		if (_giftedCreditsOnNextThread > 0) {
			// Needs AdvertManager.Instance to exist. A gift is reported as a purchase before the
			// credits are added.
			AdvertManager.Instance.DidMakePurchase();
			AddCredits(_giftedCreditsOnNextThread);
			// [NUM] in the localised message is replaced by the gifted count; for example, 3 shows
			// "3". The count is cleared only after this line, so the message gets the right value.
			OverlayManager.Instance.QueueOverlay(new OverlayInfo(ScriptLocalization.Get("_POPT_HINTGIFTREDEEMED"), ScriptLocalization.Get("_POPM_HINTGIFTREDEEMED").Replace("[NUM]", "" + _giftedCreditsOnNextThread), new string[] { ScriptLocalization.Get("_POPB_OKAY") }, null));
			_giftedCreditsOnNextThread = 0;
		}
		if (_giftedFullGameOnNextThread) {
			// Cleared first, so each gift leads to exactly one unlock check and one overlay.
			_giftedFullGameOnNextThread = false;
			// The write is skipped when the game is already unlocked by any route, including code
			// or admin overrides. The overlay below is queued either way.
			if (!AbstractSingleton<SaveLoadManager>.Instance.IsFullGameUnlocked()) AbstractSingleton<SaveLoadManager>.Instance.UnlockFullGame();
			OverlayManager.Instance.QueueOverlay(new OverlayInfo(ScriptLocalization.Get("_DID_UNLOCK_T"), ScriptLocalization.Get("_DID_UNLOCK_M"), new string[] { ScriptLocalization.Get("_POPB_OKAY") }, null));
		}
	}

	// #################################################
	// LEVEL DATA
	
	// DAILYKAMI
	public int HasPlayedDaily(string guid) {
		return _levelSaveData.HasPlayedDaily(guid);
	}

	public void IncHasPlayedDaily(string guid) {
		_levelSaveData.IncHasPlayedDaily(guid);
	}

	// STORY
	public int HasPlayedStory(int storyNum) {
		return _levelSaveData.HasPlayedStory(storyNum);
	}

	public void IncHasPlayedStory(int storyNum) {
		_levelSaveData.IncHasPlayedStory(storyNum);
	}

	public int HasFailedStory(int storyNum) {
		return _levelSaveData.HasFailedStory(storyNum);
	}

	public void IncHasFailedStory(int storyNum) {
		_levelSaveData.IncHasFailedStory(storyNum);
	}

	// FAVOURITES
	public void RefreshFavourites() {
		_levelSaveData.RefreshFavourites();
	}

	void UpdateLevels() {
		// Guarded because Update may run while the level data is absent.
		if (_levelSaveData != null) _levelSaveData.UpdateLevels();
	}

	public List<string> GetFavourites() {
		return _levelSaveData.GetFavourites();
	}

	public bool GetIsFavourite(string guid) {
		return _levelSaveData.GetIsFavourite(guid);
	}

	public void SetIsFavourite(LevelInfo levelInfo, bool favourite, bool refreshList = true) {
		_levelSaveData.SetIsFavourite(levelInfo, favourite, refreshList);
	}

	public int GetNumFollowed() {
		return _levelSaveData.GetNumFollowed();
	}

	public string[] GetFollowedUsers(int startIndex, int count) {
		return _levelSaveData.GetFollowedUsers(startIndex, count);
	}

	public bool GetIsFollowingUser(string userID) {
		return _levelSaveData.GetIsFollowingUser(userID);
	}

	public void SetIsFollowingUser(string userID, bool favourite) {
		_levelSaveData.SetIsFollowingUser(userID, favourite, true);
	}

	public void SetReported(LevelInfo levelInfo) {
		_levelSaveData.SetReported(levelInfo);
	}

	// SAVE FOR OFFLINE
	public void SaveLocal(LevelInfo levelInfo, string directoryPath) {
		_levelSaveData.SaveLocal(levelInfo, directoryPath);
	}

	public void SaveLevelComplete(LevelType type) {
		_levelSaveData.SaveLevelComplete(type);
	}

	public bool StoryPageCompleteFor(LevelInfo levelInfo) {
		return _levelSaveData.StoryPageCompleteFor(levelInfo);
	}

	public int GetPagesComplete(LevelType type) {
		int ret = _levelSaveData.GetPagesComplete(type);
		return ret;
	}

	public int GetStoryPageEarliestIncomplete() {
		return _levelSaveData.GetStoryPageEarliestIncomplete();
	}

	public bool GetStoryPageComplete(int page) {
		return _levelSaveData.GetStoryPageComplete(page);
	}

	public bool GetStoryPageUnlocked(int page) {
		return _levelSaveData.GetStoryPageUnlocked(page);
	}

	public int GetStoryLevelsComplete() {
		return _levelSaveData.GetStoryLevelsComplete();
	}

	public int GetStoryHintsUsed() {
		return _levelSaveData.GetStoryHintsUsed();
	}

	public int GetEndlessLevelsComplete() {
		return _endlessSaveData.GetNumComplete();
	}

	public int GetLevelsComplete(LevelType type) {
		return _levelSaveData.GetLevelsComplete(type);
	}

	public void SetLevelSavePosition(int index) {
		_levelSaveData.SetLevelSavePosition(index);
	}

	public void SaveElementMoved(LevelListID levelListID, LevelInfo info, int index, bool forward) {
		_levelSaveData.SaveElementMoved(levelListID, info, index, forward);
	}

	public void BeatUserLevel(LevelInfo levelInfo, List<TakenMove> moves) {
		_levelSaveData.BeatUserLevel(levelInfo, moves);
	}

	public void CheckBeatUserLevel() {
		_levelSaveData.CheckBeatUserLevel();
	}

	public void ClearBeatUserLevel() {
		_levelSaveData.ClearBeatUserLevel();
	}

	public bool GetSeenLowPower() {
		// The flag is stored as 1. Any positive value counts as seen, and a missing key reads as
		// 0.
		return PlayerPrefs.GetInt(SaveKeys.SEEN_LOW_POWER_KEY) > 0;
	}

	public void SetSeenLowPower() {
		PlayerPrefs.SetInt(SaveKeys.SEEN_LOW_POWER_KEY, 1);
	}

	public LevelInfo SaveElementDuplicated(LevelListID levelListID, LevelInfo originalLevel, int originalIndex) {
		return _levelSaveData.SaveElementDuplicated(levelListID, originalLevel, originalIndex);
	}

	public AbstractLevelList GetLevelList(LevelListID levelListID) {
		return _levelSaveData.GetLevelList(levelListID);
	}

	public void InvalidateLevelList(LevelListID levelListID) {
		_levelSaveData.InvalidateLevelList(levelListID);
	}

	public int GetLevelIndex(LevelListID levelListID, LevelInfo level) {
		return _levelSaveData.GetLevelIndex(levelListID, level);
	}

	public LevelInfo[] GetLevels(LevelListID levelListID, int startIndex, int count, Action failedCallback = null) {
		return _levelSaveData.GetLevels(levelListID, startIndex, count, failedCallback);
	}

	public void ToggleHideEndless() {
		_levelSaveData.ToggleHideEndless();
	}

	public bool GetHideEndless() {
		return _levelSaveData.GetHideEndless();
	}

	public string[] GetUsers(int startIndex, int count) {
		return _levelSaveData.GetUsers(startIndex, count);
	}

	// USER LEVELS
	public void SetActiveAdminPalette(string palette) {
		_levelSaveData.SetActiveAdminPalette(palette);
	}

	public void SetActiveAdminMoves(int moves) {
		_levelSaveData.SetActiveAdminMoves(moves);
	}

	public LevelInfo GetNamedLevelFromApp(string levelName) {
		return _levelSaveData.GetNamedLevelFromApp(levelName);
	}

	public int GetTotal(LevelListID levelListID) {
		return _levelSaveData.GetTotal(levelListID);
	}

	public void SaveUserLevelInfo(LevelInfo levelInfo, bool keepPosition = false) {
		_levelSaveData.SaveUserLevelInfo(levelInfo, keepPosition);
	}

	public void SaveAdminEditInfo(LevelInfo levelInfo) {
		_levelSaveData.SaveAdminEditInfo(levelInfo);
	}

	public LevelInfo DuplicateUserLevel(LevelInfo levelInfo) {
		return _levelSaveData.DuplicateUserLevel(levelInfo);
	}

	public LevelInfo DuplicateAdminLevel(LevelInfo levelInfo) {
		return _levelSaveData.DuplicateAdminLevel(levelInfo);
	}

	public void DeleteUserLevel(string guid) {
		_levelSaveData.DeleteUserLevel(guid);
	}

	public int GetNumPublished() {
		return _levelSaveData.GetNumPublished();
	}

	public void ResetNumPublished() {
		_levelSaveData.ResetNumPublished();
	}

	public void IncrementNumPublished() {
		_levelSaveData.IncrementNumPublished();
	}

	public bool UserLevelExists(string guid) {
		// Off the main thread this returns false without consulting the level data.
		if (!_mainThread.Equals(System.Threading.Thread.CurrentThread)) {
			return false;
		}
		return _levelSaveData.UserLevelExists(guid);
	}

	public void GetUsersByName(string name, Action<List<string>> callback) {
		_levelSaveData.GetUsersByName(name, callback);
	}

	public bool OnMainThread() {
		return _mainThread.Equals(System.Threading.Thread.CurrentThread);
	}

	void RegisterEvents() {
		// Paired with UnregisterEvents in OnDestroy; both skip the step when the level data is
		// null.
		if (_levelSaveData != null) _levelSaveData.EventLevelCountUpdated += HandleLevelCountUpdated;
	}

	void UnregisterEvents() {
		if (_levelSaveData != null) _levelSaveData.EventLevelCountUpdated -= HandleLevelCountUpdated;
	}

	void HandleLevelCountUpdated(LevelListID listID, int count) {
		if (EventLevelCountUpdated != null) EventLevelCountUpdated(listID, count);
	}

	/// <summary>
	/// Last id returned. It is static, so every caller and every instance shares it.
	/// </summary>
	static string _previousGUID;
	/// <summary>
	/// Builds the id from local time down to hundredths of a second. If the result equals the
	/// previous id, as with two calls in the same hundredth, "_copy" is added. One append always
	/// makes it differ, so the loop body runs at most once.
	/// </summary>
	public static string GetGUID() {
        DateTime d = DateTime.Now;
		string ret = "-Lvl_" + d.ToString ("yy-MM-dd_HH-mm-ss-ff");
		while (ret == _previousGUID) {
			ret = ret + "_copy";
		}
		_previousGUID = ret;
        return ret;
	}

	public float GetPuzzleSeconds(string guid) {
		// The key joins STORY_SECONDS_KEY, "_" and the guid. A puzzle that was never timed reads
		// as 0.
		return PlayerPrefs.GetFloat(SaveKeys.STORY_SECONDS_KEY + "_" + guid, 0);
	}

	public void SetPuzzleSeconds(string guid, float seconds) {
		PlayerPrefs.SetFloat(SaveKeys.STORY_SECONDS_KEY + "_" + guid, seconds);
	}

	// METRICS
	public bool AnaGetHintFirstUsed() {
		return PlayerPrefs.GetInt(SaveKeys.HINT_FIRST_USED_KEY) > 0;
	}

	public void AnaSetHintFirstUsed() {
		PlayerPrefs.SetInt(SaveKeys.HINT_FIRST_USED_KEY, 1);
	}

	public bool AnaGetHintFirstBuy() {
		return PlayerPrefs.GetInt(SaveKeys.HINT_FIRST_BUY_KEY) > 0;
	}

	public void AnaSetHintFirstBuy() {
		PlayerPrefs.SetInt(SaveKeys.HINT_FIRST_BUY_KEY, 1);
	}

	/// <summary>
	/// Total play seconds, mirrored to GAME_TIMER_KEY. GameTimerStarted is the Time.time when the
	/// current span began, and GameTimerOn tells whether a span is open.
	/// </summary>
	float SecondsSpent;
	float GameTimerStarted;
	bool GameTimerOn;
	/// <summary>
	/// Reloads the saved total and opens a new span. Called from Awake and each time focus returns.
	/// </summary>
	public void GameTimerStart() {
		SecondsSpent = PlayerPrefs.GetFloat(SaveKeys.GAME_TIMER_KEY);
		GameTimerStarted = Time.time;
		GameTimerOn = true;
	}

	public void GameTimerStop() {
		// Closes the open span: it adds the elapsed time, saves it and marks the timer off, so a
		// repeated Stop adds nothing. Example: with 100 saved and a start at Time.time 10, a stop
		// at 30 gives 120.
		if (GameTimerOn) {
			float sessionSeconds = Time.time - GameTimerStarted;
			SecondsSpent += sessionSeconds;
			GameTimerStarted = Time.time;
			PlayerPrefs.SetFloat(SaveKeys.GAME_TIMER_KEY, SecondsSpent);
			GameTimerOn = false;
		}
	}

	public float GetGameSecondsSpend() {
		// Adds the open span to the total and restarts the span at now, so a later query or Stop
		// does not count the same seconds twice. Example: 100 saved and a start at 10; a query at
		// 25 returns 115, and the next span counts from 25.
		if (GameTimerOn) {
			float sessionSeconds = Time.time - GameTimerStarted;
			SecondsSpent += sessionSeconds;
			GameTimerStarted = Time.time;
			PlayerPrefs.SetFloat(SaveKeys.GAME_TIMER_KEY, SecondsSpent);
		}
		return SecondsSpent;
	}

	/// <summary>
	/// Losing focus saves the time so far, and regaining it starts a new span from the saved total.
	/// </summary>
	void OnApplicationFocus(bool hasFocus) {
		if (hasFocus) {
			GameTimerStart();
		} else {
			GameTimerStop();
		}
	}

	public void SetAdWatchTimer() {
		DateTime d = DateTime.Now;
		PlayerPrefsX.SetDateTime(SaveKeys.TIME_AD_WATCHED_KEY, d);
	}

	public int SecondsUtilAd() {
		DateTime d_Last;
		// With no stored ad time, no wait is needed and 0 is returned.
		if (PlayerPrefsX.GetDateTime(SaveKeys.TIME_AD_WATCHED_KEY, out d_Last)) {
			DateTime d_Now = DateTime.Now;
			TimeSpan diff = d_Now.Subtract(d_Last);
			// Elapsed time is rounded to whole seconds.
			int timePassed = Mathf.RoundToInt((float)diff.TotalSeconds);
			// The A/B delay is multiplied by 60 before comparing with seconds. Example: a delay of
			// 5 gives 300, and 120 seconds elapsed leaves 180; anything past 300 is clamped to 0.
			int minimumTime = _ABTestSaveData.GetHintsAdDelay() * 60;
			int remaining = minimumTime - timePassed;
			return remaining < 0 ? 0 : remaining;

		} else {
			return 0;
		}
	}

	public bool GetDailyNoteAsked() {
		// A code that hides review prompts makes the daily notification question count as already
		// asked.
		if (CodeManager.Instance.CodeHideReview()) return true;
		return PlayerPrefs.GetInt(SaveKeys.ASKED_NOT_DAILY) == 1;
	}

	public void SetDailyNoteAsked() {
		PlayerPrefs.SetInt(SaveKeys.ASKED_NOT_DAILY, 1);
	}

	public bool GetDailyNoteOn() {
		// The same code forces daily notifications off, whatever the stored choice.
		if (CodeManager.Instance.CodeHideReview()) return false;
		return PlayerPrefs.GetInt(SaveKeys.ALLOW_NOT_DAILY) == 1;
	}
	public void SetDailyNoteOn() {
		PlayerPrefs.SetInt(SaveKeys.ALLOW_NOT_DAILY, 1);
	}

	public void SetDailyNoteOff() {
		PlayerPrefs.SetInt(SaveKeys.ALLOW_NOT_DAILY, 0);
	}

	public bool GetHasSeenAR() {
		// A missing key counts as not seen.
		if (!PlayerPrefs.HasKey(SaveKeys.SEEN_AR)) return false;
		return PlayerPrefs.GetInt(SaveKeys.SEEN_AR) > 0;
	}
	public void SetHasSeenAR() {
		PlayerPrefs.SetInt(SaveKeys.SEEN_AR, 1);
	}

	/// <summary>
	/// Returns the live endless data object that Update also ticks every frame.
	/// </summary>
	public EndlessSaveData EndlessSaveData() {
		return _endlessSaveData;
	}

	void UpdateEndless() {
		_endlessSaveData.Update();
	}

	public void DisableAdsNow()
	{
		// Stored as 1 or 0, and read back by GetDisabledAds as greater than 0.
		PlayerPrefs.SetInt(SaveKeys.ADS_DISABLE, 1);
	}

	public void EnableAdsNow()
	{
		PlayerPrefs.SetInt(SaveKeys.ADS_DISABLE, 0);
	}

	public bool GetDisabledAds()
	{
		return (PlayerPrefs.GetInt(SaveKeys.ADS_DISABLE) > 0);
	}

	public bool GetDidEverShowAd()
	{
		return (PlayerPrefs.GetInt(SaveKeys.ADS_SHOWN_FIRSTPOP) > 0);
	}

	public void SetDidEverShowAd()
	{
		PlayerPrefs.SetInt(SaveKeys.ADS_SHOWN_FIRSTPOP, 1);
	}

	public bool GetDidShowAdEnd()
	{
		return (PlayerPrefs.GetInt(SaveKeys.ADS_SHOWN_ENDPOP) > 0);
	}
	
	public void SetDidShowAdEnd()
	{
		PlayerPrefs.SetInt(SaveKeys.ADS_SHOWN_ENDPOP, 1);
	}
}
