/*
 * Keeps the A/B test settings in PlayerPrefs: the test group, hint prompt and ad delays, tier
 * count, ad flags and the ad reset bounds. SetFromParse fills every key from a Parse server
 * object, or from built-in defaults when the object is null or lacks a field, then saves. A call
 * from a thread other than the one that built the instance is parked in a field and applied later
 * by UpdateOnMainThread on the constructing thread. The getters read PlayerPrefs directly, so they
 * return whatever the last applied write stored.
 */
using System;
using System.Threading;
using Parse;
using UnityEngine;

public class ABTestSaveData
{
    /// <summary>
    /// Holds the server object from an off-thread call until UpdateOnMainThread applies it. A
    /// second off-thread call before then replaces the first, so only the latest is kept.
    /// </summary>
    private ParseObject _serverInfoForMainThread;
    /// <summary>
    /// Thread that ran the constructor. SetFromParse treats every other thread as off-main and
    /// defers its work.
    /// </summary>
    private Thread _mainThread;

    /// <summary>
    /// Set when an update is parked and cleared once UpdateOnMainThread applies it.
    /// </summary>
    public bool WaitingForMainThread;

    public ABTestSaveData()
    {
        _mainThread = Thread.CurrentThread;

        if (!PlayerPrefs.HasKey(SaveKeys.TEST_GROUP_KEY))
        {
            // Seeding the group first makes the following SetFromParse(null) read "Default" back
            // as the current group. It therefore finds no group change and only writes the default
            // values for the other keys.
            PlayerPrefs.SetString(SaveKeys.TEST_GROUP_KEY, "Default");
            SetFromParse(null);
        }
    }

    public void CheckDefaults()
    {
        if (GetTestGroup() == null)
        {
            SetFromParse(null);
        }
    }

    public void UpdateOnMainThread()
    {
        if (_serverInfoForMainThread != null)
        {
            SetFromParse(_serverInfoForMainThread);
            // Cleared after applying, so each parked object is written once.
            _serverInfoForMainThread = null;

            WaitingForMainThread = false;
        }
    }

    public void SetFromParse(ParseObject serverInfo)
    {
        // PlayerPrefs may only be used on the main thread, so defer the update until then
        if (!_mainThread.Equals(Thread.CurrentThread))
        {
            _serverInfoForMainThread = serverInfo;
            WaitingForMainThread = true;
            return;
        }

        // The group starts as the stored one, so a server object without "testGroup" keeps it.
        // Every other value starts from a default rather than its stored value, so a missing field
        // resets that key.
        string testGroup = GetTestGroup();
        // defaults
        bool hintsAd = false;
        bool hintsAdWhenPurchased = false;
        bool otherAd = false;
		
        int hintsPromptDelay = 3;
        int hintsAdDelay = 60;
        int hintsTierCount = 5;
        int hintsAdResetMin = 2;
        int hintsAdResetMax = 6;

        if (serverInfo != null)
        {
            string stringTestGroup;
            if (serverInfo.TryGetValue("testGroup", out stringTestGroup))
            {
                testGroup = stringTestGroup;
            }

            int intHintsPromptDelay;
            if (serverInfo.TryGetValue("hintsPromptDelay", out intHintsPromptDelay))
            {
                hintsPromptDelay = intHintsPromptDelay;
            }

            int intHintsAdDelay;
            if (serverInfo.TryGetValue("hintsAdDelay", out intHintsAdDelay))
            {
                hintsAdDelay = intHintsAdDelay;
            }

            int intHintsTierCount;
            if (serverInfo.TryGetValue("hintsTiers", out intHintsTierCount))
            {
                hintsTierCount = intHintsTierCount;
            }

            bool boolHintsAd;
            if (serverInfo.TryGetValue("hintsAd3", out boolHintsAd))
            {
                hintsAd = boolHintsAd;

                Debug.Log("get_hintAd: " + boolHintsAd);
            }

            bool boolHintsAdWhenPurchased;
            if (serverInfo.TryGetValue("hintsAdWhenPurchased", out boolHintsAdWhenPurchased))
            {
                hintsAdWhenPurchased = boolHintsAdWhenPurchased;

                Debug.Log("get_hintAdWhenPurchased: " + boolHintsAdWhenPurchased);
            }


            bool boolOtherAd;
            if (serverInfo.TryGetValue("otherAd", out boolOtherAd))
            {
                otherAd = boolOtherAd;

                Debug.Log("get_otherAd: " + boolOtherAd);
            }

            int intHintsAdResetMin;
            if (serverInfo.TryGetValue("hintsAdResetReqMin", out intHintsAdResetMin))
            {
                hintsAdResetMin = intHintsAdResetMin;
            }

            int intHintsAdResetMax;
            if (serverInfo.TryGetValue("hintsAdResetReqMax", out intHintsAdResetMax))
            {
                hintsAdResetMax = intHintsAdResetMax;
            }
        }

        if (testGroup != GetTestGroup())
        {
            AnalyticsManager.Instance.ChangedTestGroup(testGroup);
        }

        PlayerPrefs.SetString(SaveKeys.TEST_GROUP_KEY, testGroup);
        PlayerPrefs.SetInt(SaveKeys.HINTS_PROMPT_DELAY_KEY, hintsPromptDelay);
        PlayerPrefs.SetInt(SaveKeys.HINTS_AD_DELAY_KEY, hintsAdDelay);
        PlayerPrefs.SetInt(SaveKeys.HINTS_TIERS_KEY, hintsTierCount);
        // Booleans are stored as 1 or 0; the getters below read any value above 0 as true.
        PlayerPrefs.SetInt(SaveKeys.HINTS_AD_KEY, hintsAd ? 1 : 0);
        PlayerPrefs.SetInt(SaveKeys.HINTS_AD_WHEN_PURCHASED_KEY, hintsAdWhenPurchased ? 1 : 0);
        PlayerPrefs.SetInt(SaveKeys.OTHER_AD_KEY, otherAd ? 1 : 0);
        PlayerPrefs.SetInt(SaveKeys.HINTS_AD_RESETS_MIN_KEY, hintsAdResetMin);
        PlayerPrefs.SetInt(SaveKeys.HINTS_AD_RESETS_MAX_KEY, hintsAdResetMax);

        Debug.Log("Setting test group: " + testGroup);

        // Flushes the writes above to disk.
        PlayerPrefs.Save();
    }

    public string GetTestGroup()
    {
        return PlayerPrefs.GetString(SaveKeys.TEST_GROUP_KEY);
    }

	public int GetHintsPromptDelay()
	{
		int delay = PlayerPrefs.GetInt(SaveKeys.HINTS_PROMPT_DELAY_KEY);

		bool firstBuy = SaveLoadManager.Instance.AnaGetHintFirstBuy();

		// With no hints offer and the first-buy flag set, the stored delay is tripled, e.g. the
		// default 3 becomes 9.
		if (!OnlineManager.Instance.HasHintsOffer () && firstBuy) {
			delay *= 3; // cooldown over all 3 hint prompts
		}

		return delay;
	}

    public int GetHintsTierCount()
    {
        return PlayerPrefs.GetInt(SaveKeys.HINTS_TIERS_KEY);
    }

    public bool GetHinstAdWhenPurchased()
    {
        // Reads as false when the key holds 0, which SetFromParse writes when the server field is
        // absent.
        return PlayerPrefs.GetInt(SaveKeys.HINTS_AD_WHEN_PURCHASED_KEY) > 0;
    }

    public bool GetHintsAd()
    {
        return PlayerPrefs.GetInt(SaveKeys.HINTS_AD_KEY) > 0;
    }

    public bool GetOtherAd()
    {
        return PlayerPrefs.GetInt(SaveKeys.OTHER_AD_KEY) > 0;
    }

    public int GetHintsAdDelay()
    {
        return PlayerPrefs.GetInt(SaveKeys.HINTS_AD_DELAY_KEY);
    }

    public int GetHintsAdResetMin()
    {
        return PlayerPrefs.GetInt(SaveKeys.HINTS_AD_RESETS_MIN_KEY);
    }

    public int GetHintsAdResetMax()
    {
        // Paired with GetHintsAdResetMin; defaults are 2 and 6 unless the server sends
        // "hintsAdResetReqMin" and "hintsAdResetReqMax".
        return PlayerPrefs.GetInt(SaveKeys.HINTS_AD_RESETS_MAX_KEY);
    }
}
