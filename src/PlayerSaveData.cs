/*
 * Stores and reads the player's local progress and account flags in Unity PlayerPrefs. The stores
 * cover credits, rating and review prompts, ad prompt timing, palette tier unlocks, purchase
 * counters and per-level hint counts. Most setters write straight to PlayerPrefs; the
 * registered-account flag and the temp password are only held in fields until UpdatePlayer writes
 * them and calls PlayerPrefs.Save. Hint purchases and per-level hints use the KamiSaveState save
 * on every platform except iPhone, and PlayerPrefs on iPhone, so the two stores keep separate
 * values. Getters mostly check HasKey first and return false, 0 or an empty string when nothing is
 * saved.
 */
using KamiSaving;
using SaveGame;
using UnityEngine;

public class PlayerSaveData
{
    /// <summary>
    /// Pending flag raised by SetRegisteredAccount and cleared by UpdatePlayer, which writes
    /// _valueToSetRegistered once per raise.
    /// </summary>
    private bool _readyToSetRegisteredAccount;
    private bool _valueToSetRegistered;
    /// <summary>
    /// Pending temp password; it is never reset to null here, so once set it is rewritten to
    /// PlayerPrefs on every UpdatePlayer call.
    /// </summary>
    private string _tempPasswordToBeSet;

    public PlayerSaveData()
    {
    }

    public void Init()
    {
    }

    public void UpdatePlayer()
    {
        // Clearing the flag before writing means one SetRegisteredAccount call results in exactly
        // one write of the registered value.
        if (_readyToSetRegisteredAccount)
        {
            _readyToSetRegisteredAccount = false;
            PlayerPrefsX.SetBool(SaveKeys.REGISTERED_ACCOUNT_KEY, _valueToSetRegistered);
        }

        if (_tempPasswordToBeSet != null)
        {
            PlayerPrefs.SetString(SaveKeys.TEMP_PASSWORD_KEY, _tempPasswordToBeSet);
        }

        // This Save also commits writes made elsewhere without their own Save, such as the rating
        // counter, favourites count and purchase counters.
        PlayerPrefs.Save();
    }

    public void SaveOldData(string username, string userid)
    {
        PlayerPrefs.SetString(SaveKeys.OLD_USER_NAME_KEY, username);
        PlayerPrefs.SetString(SaveKeys.OLD_USER_ID_KEY, userid);
    }

    /// <summary>
    /// Returns an empty string rather than null when no old username was saved; GetOldUserId
    /// behaves the same.
    /// </summary>
    public string GetOldUsername()
    {
        if (PlayerPrefs.HasKey(SaveKeys.OLD_USER_NAME_KEY))
        {
            return PlayerPrefs.GetString(SaveKeys.OLD_USER_NAME_KEY);
        }

        return string.Empty;
    }

    public string GetOldUserId()
    {
        if (PlayerPrefs.HasKey(SaveKeys.OLD_USER_ID_KEY))
        {
            return PlayerPrefs.GetString(SaveKeys.OLD_USER_ID_KEY);
        }

        return string.Empty;
    }

	public void SetSeenApology(bool seen)
	{
		PlayerPrefsX.SetBool(SaveKeys.SEEN_APOLOGY_KEY, true);
	}

	public bool SeenApology()
	{
		if (PlayerPrefs.HasKey(SaveKeys.SEEN_APOLOGY_KEY))
		{
			return PlayerPrefsX.GetBool(SaveKeys.SEEN_APOLOGY_KEY);
		}
		return false;
	}

    public bool HasPlayedBefore()
    {
        if (PlayerPrefs.HasKey(SaveKeys.HAS_PLAYED_KEY))
        {
            // Any positive stored value counts as played; SetGameLaunched stores 1.
            return PlayerPrefs.GetInt(SaveKeys.HAS_PLAYED_KEY) > 0;
        }

        return false;
    }

    /// <summary>
    /// First-launch setup runs only while no played marker exists: it marks the game as played,
    /// grants MainConfig.STARTING_HINTS as credits, sets the last daily count to 5 and saves, so
    /// later launches skip it.
    /// </summary>
    public void SetGameLaunched()
    {
        if (!SaveLoadManager.Instance.HasPlayedBefore())
        {
            PlayerPrefs.SetInt(SaveKeys.HAS_PLAYED_KEY, 1);
            SaveLoadManager.Instance.AddCredits(MainConfig.STARTING_HINTS);

            SaveLoadManager.Instance.SetLastDailyCount(5);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Only records the value; nothing reaches PlayerPrefs until the next UpdatePlayer call.
    /// </summary>
    public void SetRegisteredAccount(bool registered)
    {
        _readyToSetRegisteredAccount = true;
        _valueToSetRegistered = registered;
    }

    public bool IsAccountRegistered()
    {
        if (PlayerPrefs.HasKey(SaveKeys.REGISTERED_ACCOUNT_KEY))
        {
            return PlayerPrefsX.GetBool(SaveKeys.REGISTERED_ACCOUNT_KEY);
        }

        return false;
    }

    public bool IsFullGameUnlocked()
    {
        // The HasKey check runs first, so a missing key gives false without reading the bool.
        return PlayerPrefs.HasKey(SaveKeys.UNLOCKED_KEY) && PlayerPrefsX.GetBool(SaveKeys.UNLOCKED_KEY);
    }

    /// <summary>
    /// Deferred like the registered flag; GetTempPassword reads only what UpdatePlayer has already
    /// written.
    /// </summary>
    public void SetTempPassword(string password)
    {
        _tempPasswordToBeSet = password;
    }

    public string GetTempPassword()
    {
        if (PlayerPrefs.HasKey(SaveKeys.TEMP_PASSWORD_KEY))
        {
            return PlayerPrefs.GetString(SaveKeys.TEMP_PASSWORD_KEY);
        }

        return string.Empty;
    }

    public void UnlockFullGame()
    {
        PlayerPrefsX.SetBool(SaveKeys.UNLOCKED_KEY, true);
    }

    public bool HasReviewed()
    {
        if (PlayerPrefs.HasKey(SaveKeys.HAS_REVIEWED_KEY))
        {
            return PlayerPrefsX.GetBool(SaveKeys.HAS_REVIEWED_KEY);
        }

        return false;
    }

    public void SetHasReviewed()
    {
        PlayerPrefsX.SetBool(SaveKeys.HAS_REVIEWED_KEY, true);
    }

    public int NumTimesSeenRatingPopup()
    {
        if (PlayerPrefs.HasKey(SaveKeys.NUM_RATINGS_SEEN_KEY))
        {
            return PlayerPrefs.GetInt(SaveKeys.NUM_RATINGS_SEEN_KEY);
        }

        return 0;
    }

    public void IncrementNumRatingsSeen()
    {
        // Read-modify-write: on a fresh install NumTimesSeenRatingPopup returns 0, so the first
        // call stores 1. No Save here; it relies on a later PlayerPrefs.Save.
        PlayerPrefs.SetInt(SaveKeys.NUM_RATINGS_SEEN_KEY, NumTimesSeenRatingPopup() + 1);
    }

    public int GetLastFavouritesCount()
    {
        if (PlayerPrefs.HasKey(SaveKeys.LAST_FAV_COUNT))
        {
            return PlayerPrefs.GetInt(SaveKeys.LAST_FAV_COUNT);
        }

        return 0;
    }

    public void SetLastFavouriteCount(int favourites)
    {
        PlayerPrefs.SetInt(SaveKeys.LAST_FAV_COUNT, favourites);
    }

    public int GetLastDailyCount()
    {
        if (PlayerPrefs.HasKey(SaveKeys.LAST_DAILY_COUNT))
        {
            return PlayerPrefs.GetInt(SaveKeys.LAST_DAILY_COUNT);
        }

        return 0;
    }

    public void SetLastDailyCount(int favourites)
    {
        PlayerPrefs.SetInt(SaveKeys.LAST_DAILY_COUNT, favourites);
    }

    /// <summary>
    /// If no time is stored, the current time is stored and returned, so the first query starts the
    /// clock and later calls return that stored moment until SetAdPromptSeenTime replaces it.
    /// </summary>
    public System.DateTime GetLastAdPromptSeenTime()
    {
        System.DateTime outTime = System.DateTime.Now.Subtract(new System.TimeSpan(24, 0, 0));

        if (PlayerPrefs.HasKey(SaveKeys.LAST_AD_PROMPT_SEEN_KEY))
        {
            PlayerPrefsX.GetDateTime(SaveKeys.LAST_AD_PROMPT_SEEN_KEY, out outTime);
        }
        else
        {
            outTime = System.DateTime.Now;
            PlayerPrefsX.SetDateTime(SaveKeys.LAST_AD_PROMPT_SEEN_KEY, outTime);
        }

        return outTime;
    }

    public void SetAdPromptSeenTime()
    {
        PlayerPrefsX.SetDateTime(SaveKeys.LAST_AD_PROMPT_SEEN_KEY, System.DateTime.Now);
    }

    public bool SpecialTierUnlocked(int tier)
    {
        var key = GetTierKey(tier);
        if (PlayerPrefs.HasKey(key))
        {
            return PlayerPrefsX.GetBool(key);
        }

        return false;
    }

    public void UnlockPaletteTier(int tier)
    {
        PlayerPrefsX.SetBool(GetTierKey(tier), true);
        // Saved immediately, unlike UnlockFullGame and SetHasReviewed.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Any tier other than 1 or 2, for example 0 or 4, maps to the tier-3 key.
    /// </summary>
    private string GetTierKey(int tier)
    {
        if (tier == 1)
        {
            return SaveKeys.SPECIAL_TIER_1;
        }
        else if (tier == 2)
        {
            return SaveKeys.SPECIAL_TIER_2;
        }
        else
        {
            return SaveKeys.SPECIAL_TIER_3;
        }
    }

    public int GetCredits()
    {
        if (PlayerPrefs.HasKey(SaveKeys.CREDITS_SAVE_KEY))
        {
            return PlayerPrefs.GetInt(SaveKeys.CREDITS_SAVE_KEY);
        }

        return 0;
    }

    /// <summary>
    /// Every credit change is flushed to disk at once through this method.
    /// </summary>
    private void SetCredits(int credits)
    {
        PlayerPrefs.SetInt(SaveKeys.CREDITS_SAVE_KEY, credits);
        PlayerPrefs.Save();
    }

    public void AddCredits(int credits)
    {
        SetCredits(GetCredits() + credits);
    }

    /// <summary>
    /// Clamps at zero: 3 credits minus 5 gives -2, stored as 0. AddCredits has no such clamp.
    /// </summary>
    public void RemoveCredits(int credits)
    {
        int oldCredits = GetCredits();
        oldCredits -= credits;
        oldCredits = Mathf.Max(0, oldCredits);
        SetCredits(oldCredits);
    }

    /// <summary>
    /// On iPhone the value comes from PlayerPrefs.GetInt, which yields 0 for a missing key, so no
    /// HasKey check is needed.
    /// </summary>
    public int HasPurchasedHints()
    {
        if(Application.platform != RuntimePlatform.IPhonePlayer)
        {
            return BaseSaveGameManager<KamiSaveState>.State().HintsBought.Get();
        }
        int hasInt = PlayerPrefs.GetInt(SaveKeys.HAS_PURCHASED_HINTS_KEY);
        return hasInt;
    }

    public void IncHasPurchasedHints()
    {
        if (Application.platform != RuntimePlatform.IPhonePlayer)
        {
            BaseSaveGameManager<KamiSaveState>.State().HintsBought.Set(BaseSaveGameManager<KamiSaveState>.State().HintsBought.Get() + 1);
            return;
        }
        int hasInt = PlayerPrefs.GetInt(SaveKeys.HAS_PURCHASED_HINTS_KEY);
        PlayerPrefs.SetInt(SaveKeys.HAS_PURCHASED_HINTS_KEY, hasInt + 1);
    }

    public int HasWatchedAdHints()
    {
        // These counters rely on GetInt returning 0 for a missing key, so each starts at 0 and the
        // Inc methods store 1 on first use; none of them call Save.
        int hasInt = PlayerPrefs.GetInt(SaveKeys.HAS_WATCHED_AD_HINTS_KEY);
        return hasInt;
    }

    public void IncHasWatchedAdHints()
    {
        int hasInt = PlayerPrefs.GetInt(SaveKeys.HAS_WATCHED_AD_HINTS_KEY);
        PlayerPrefs.SetInt(SaveKeys.HAS_WATCHED_AD_HINTS_KEY, hasInt + 1);
    }

    public int HasPublishStarted()
    {
        int hasInt = PlayerPrefs.GetInt(SaveKeys.HAS_PUBLISHED_KEY);
        return hasInt;
    }

    public int HasSharedURL()
    {
        int hasInt = PlayerPrefs.GetInt(SaveKeys.HAS_SHARED_KEY);
        return hasInt;
    }

    public void IncHasPublishStarted()
    {
        int hasInt = PlayerPrefs.GetInt(SaveKeys.HAS_PUBLISHED_KEY);
        PlayerPrefs.SetInt(SaveKeys.HAS_PUBLISHED_KEY, hasInt + 1);
    }

    public void IncHasSharedURL()
    {
        int hasInt = PlayerPrefs.GetInt(SaveKeys.HAS_SHARED_KEY);
        PlayerPrefs.SetInt(SaveKeys.HAS_SHARED_KEY, hasInt + 1);
    }

    /// <summary>
    /// On platforms other than iPhone the count comes from the puzzle state for this guid, with 0
    /// when GetPuzzle returns null. On iPhone it is read from a per-level key built as
    /// LEVEL_HINTS_KEY followed by the guid.
    /// </summary>
    public int GetNumHintsForLevel(string guid)
    {
        if (Application.platform != RuntimePlatform.IPhonePlayer)
        {
            var state = BaseSaveGameManager<KamiSaveState>.State().GetPuzzle(guid);
            if (state == null)
            {
                return 0;
            }
            return state.hintsUsed.Get();
        }
        var levelHintsKey = SaveKeys.LEVEL_HINTS_KEY + guid;
        if (PlayerPrefs.HasKey(levelHintsKey))
        {
            return PlayerPrefs.GetInt(levelHintsKey);
        }
        return 0;
    }

    public void SaveHintsForLevel(string guid, int hints)
    {
        if (Application.platform != RuntimePlatform.IPhonePlayer)
        {
            // The write goes through AddPuzzle rather than GetPuzzle, so the hint count is set on
            // the state AddPuzzle returns for this guid.
            var state = BaseSaveGameManager<KamiSaveState>.State().AddPuzzle(guid);
            state.hintsUsed.Set(hints);
            return;
        }
        string levelHintsKey = SaveKeys.LEVEL_HINTS_KEY + guid;
        PlayerPrefs.SetInt(levelHintsKey, hints);
        PlayerPrefs.Save();
    }
}
