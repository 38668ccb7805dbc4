/// <summary>
/// PlayerPrefs keys of the local save, plus the Resources paths of the rank lists. Keys ending in
/// an underscore or named PREFIX get an id appended.
/// </summary>
public static class SaveKeys
{
	// Player
	public const string HAS_PLAYED_KEY = "HasPlayed";
	/// <summary>
	/// Each stored string below is the PlayerPrefs name of a saved value; renaming one leaves data
	/// saved under the old name unread, so existing players lose it.
	/// </summary>
	public const string REGISTERED_ACCOUNT_KEY = "RegisteredAccount";
	public const string TEMP_PASSWORD_KEY = "TempPassword";
	public const string DEFAULT_TEMP_PASSWORD = "KamiTempAccount";
	public const string OLD_USER_NAME_KEY = "OldUserName";
	public const string OLD_USER_ID_KEY = "OldUserId";
	public const string SEEN_APOLOGY_KEY = "SeenApology";
	public const string UNLOCKED_KEY = "FullGameUnlocked";
	/// <summary>
	/// The three special tiers are separate keys rather than one stem with a number appended, since
	/// none ends in an underscore.
	/// </summary>
	public const string SPECIAL_TIER_1 = "SpecialTier1";
	public const string SPECIAL_TIER_2 = "SpecialTier2";
	public const string SPECIAL_TIER_3 = "SpecialTier3";
	public const string HAS_REVIEWED_KEY = "HasReviewed";
	public const string NUM_RATINGS_SEEN_KEY = "NumRatingsSeen";
	public const string LAST_FAV_COUNT = "LastFavCount";
	public const string LAST_DAILY_COUNT = "LastDailyCount";
	public const string LAST_AD_PROMPT_SEEN_KEY = "LastAdPromptSeen";

	// Hints
	public const string CREDITS_SAVE_KEY = "Credits";
	public const string HAS_PURCHASED_HINTS_KEY = "HasPurchasedHints";
	public const string HAS_WATCHED_AD_HINTS_KEY = "HasWatchedAdHints";
	/// <summary>
	/// Ends in an underscore, so it is a stem: appending an id, say 12, gives the key
	/// LevelHints_12, one saved entry per id.
	/// </summary>
	public const string LEVEL_HINTS_KEY = "LevelHints_";
	public const string HINT_FIRST_USED_KEY = "HintFirstUsed";
	public const string HINT_FIRST_BUY_KEY = "HintFirstBuy";
	public const string TIME_AD_WATCHED_KEY = "TimeAdWatched";

	// Publishing and sharing
	public const string HAS_PUBLISHED_KEY = "HasPublished";
	public const string HAS_SHARED_KEY = "HasShared";

	// Scores and time
	public const string PROGRESS_STRING_PREFIX = "Progress_";
	public const string STORY_SECONDS_KEY = "StorySeconds";
	public const string GAME_TIMER_KEY = "GameTimer";

	// Settings
	public const string VOLUME_KEY = "Volume";
	public const string LOW_POWER_MODE_KEY = "LowPowerMode";
	public const string SEEN_LOW_POWER_KEY = "SeenLowPower";
	public const string COLOUR_BLIND_MODE_KEY = "ColourBlindMode";
	public const string DISABLE_MUSIC_IN_LEVEL_KEY = "DisableMusicInLevel";
	public const string ASKED_NOT_DAILY = "AskedDailyNotification";
	public const string ALLOW_NOT_DAILY = "AllowDailyNotification";
	public const string SEEN_AR = "SeenAR";

	// Tutorials
	public const string STORY_TUTORIAL_SEEN_KEY = "StoryTutorialSeen";
	public const string STORY_2_TUTORIAL_SEEN_KEY = "Story2TutorialSeen";
	public const string WORKSHOP_TUTORIAL_SEEN_KEY = "WorkshopTutorialSeen";
	public const string PUBLISH_TUTORIAL_SEEN_KEY = "PublishTutorialSeen";
	public const string PALETTE_TUTORIAL_SEEN_KEY = "PaletteTutorialSeen";
	public const string FAV_TUTORIAL_SEEN_KEY = "FavTutorialSeen";
	public const string SPECIAL_PALETTE_SEEN_KEY = "SpecialPaletteSeen";
	public const string USERNAME_CREATED_KEY = "UsernameCreated";
	/// <summary>
	/// Constant names and stored strings don't always match word for word (this string adds Seen),
	/// so search for the string when tracing a saved value.
	/// </summary>
	public const string FOLLOW_TUTORIAL_KEY = "FollowTutorialSeen";
	public const string NEW_MODE_TUTORIAL_KEY = "NewModeTutorialSeen";

	// Ranks
	public const string ACTIVE_RANK_PAGE_KEY = "ActiveRankPage";
	/// <summary>
	/// Stem with an id appended per rank, giving keys such as HasRank_3.
	/// </summary>
	public const string HAS_RANK_KEY = "HasRank_";
	public const string RANK_SELECTED_KEY = "RankSelected";
	/// <summary>
	/// Unlike the keys around them, these five are Resources paths of the rank list assets, not
	/// PlayerPrefs names, so moving or renaming an asset means changing its path here.
	/// </summary>
	public const string RANKS_STORY_PATH = "Ranks/RanksStory";
	public const string RANKS_DAILY_PATH = "Ranks/RanksDaily";
	public const string RANKS_EXPLORE_PATH = "Ranks/RanksExplore";
	public const string RANKS_ENDLESS_PATH = "Ranks/RanksEndless";
	public const string RANKS_SPECIAL_PATH = "Ranks/RanksSpecial";

	// Endless
	public const string ENDLESS_CURRENT_ID = "EndlessCurrentId";
	public const string ENDLESS_COMPLETE = "EndlessComplete";
	public const string ENDLESS_COMPLETE_COUNT = "EndlessCompleteCount";
	/// <summary>
	/// The save holds the string EndlessHighestStreak, not the constant's name, so that string is
	/// what must stay fixed.
	/// </summary>
	public const string HIGHEST_STREAK_KEY = "EndlessHighestStreak";

	// Test groups (ABTestSaveData)
	public const string TEST_GROUP_KEY = "TestGroup";
	public const string HINTS_PROMPT_DELAY_KEY = "HintsPromptDelay";
	public const string HINTS_AD_DELAY_KEY = "HintsAdDelay";
	public const string HINTS_TIERS_KEY = "HintsTiers";
	/// <summary>
	/// The string HintsAd is also the start of HintsAdDelay and the other HintsAd strings, so keys
	/// must be matched whole, never by prefix.
	/// </summary>
	public const string HINTS_AD_KEY = "HintsAd";
	public const string HINTS_AD_WHEN_PURCHASED_KEY = "HintsAdWhenPurchased";
	public const string OTHER_AD_KEY = "OtherAd";
	public const string HINTS_AD_RESETS_MIN_KEY = "HintsAdResetsMin";
	public const string HINTS_AD_RESETS_MAX_KEY = "HintsAdResetsMax";

	// Adverts
	public const string ADS_DISABLE = "AdsDisabled";
	public const string ADS_SHOWN_FIRSTPOP = "AdsShownFirstPopup";
	public const string ADS_SHOWN_ENDPOP = "AdsShownEndPopup";

	// Level progress (LevelSaveData)
	public const string PLAYED_DAILY_PREFIX = "PlayedDaily_";
	public const string PLAYED_STORY_PREFIX = "PlayedStory_";
	public const string FAILED_STORY_PREFIX = "FailedStory_";
	public const string LEVELS_COMPLETE_PREFIX = "LevelsComplete_";
	public const string FOLLOWED_USERS_KEY = "FollowedUsers";
	public const string REPORTED_LEVELS_KEY = "ReportedLevels";
	public const string BEATEN_LEVELS_KEY = "BeatenLevels";
	public const string NUM_PUBLISHED_KEY = "NumPublished";
	public const string HIDE_ENDLESS_KEY = "HideEndless";
	public const string ADMIN_PALETTE_KEY = "AdminPalette";
	/// <summary>
	/// A new key needs a string no other constant here uses, since two constants with one string
	/// would read and write the same saved value.
	/// </summary>
	public const string ADMIN_MOVES_KEY = "AdminMoves";
}
