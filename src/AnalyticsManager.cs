/*
 * Sends custom analytics events through Unity Analytics, prefixing every name with "6_" and
 * tagging each with the player's test group from SaveLoadManager. Nothing goes out until
 * InformGameStarted has been called, unless a caller sets overrideStart. The level, hint and
 * publish helpers build a data dictionary and check counters or flags persisted by SaveLoadManager
 * to send an extra first-time event, then bump the counter. Level events pass through
 * _SendLevelBasedEvent, which adds level type, number and optional minutes, and drops workshop and
 * admin-edit levels.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;

public class AnalyticsManager : SingletonBehaviour<AnalyticsManager> {
    public enum ModeOption {
        MainMenu,
        Story,
        Daily,
        User,
        Editor,
        AR
    };

    /// <summary>
    /// Starts as MainMenu, so ModeChanged(MainMenu) before any other mode sends nothing.
    /// </summary>
    ModeOption _modeCurrent;
    /// <summary>
    /// Seconds since the last mode change; it wraps back to 0 each time it passes 60.
    /// </summary>
    float _modeChangedMinute;

    public bool _gameStarted;

    protected override void Awake() {
        _modeCurrent = ModeOption.MainMenu;
        _modeChangedMinute = 0;
        base.Awake();
    }

    public void InformGameStarted() {
        _gameStarted = true;
    }

    /// <summary>
    /// Example: once the game has started, SendEvent("Story_Opened") sends "6_Story_Opened" with a
    /// dictionary holding only Group. A caller's dictionary is modified in place, and any Group key
    /// it already had is overwritten.
    /// </summary>
    public void SendEvent(string eventName, Dictionary<string, object> eventData = null, bool overrideStart = false) {
        if (!overrideStart && !_gameStarted) {
            return;
        }

        Debug.Log("EVENT: " + eventName);
                  
        if (eventData == null) {
            eventData = new Dictionary<string, object>();
        }

        AddOrUpdate(eventData, "Group", SaveLoadManager.Instance.ABData().GetTestGroup());

        Analytics.CustomEvent("6_" + eventName, eventData);
    }

    /// <summary>
    /// Before the game starts this returns without recording the mode either. MainMenu and AR have
    /// no event name, so switching to them only updates the current mode and resets the timer.
    /// </summary>
    public void ModeChanged(ModeOption mode) {
        if (!_gameStarted || _modeCurrent == mode) {
            return;
        }

        string evtName = null;

        switch (mode) {
            case ModeOption.Story:
                evtName = "Story_Opened";
                break;
            case ModeOption.Daily:
                evtName = "Daily_Opened";
                break;
            case ModeOption.User:
                evtName = "User_Opened";
                break;
            case ModeOption.Editor:
                evtName = "Editor_Opened";
                break;
        }
                
        if (evtName != null) {
            SendEvent(evtName);
        }

        _modeCurrent = mode;
        _modeChangedMinute = 0;
    }

    private void Update() {
        _modeChangedMinute += Time.deltaTime;
        if (_modeChangedMinute > 60) {
            _modeChangedMinute = 0;
        }
    }

    /// <summary>
    /// Workshop levels send Edit_Started straight through SendEvent and stop there, because
    /// _SendLevelBasedEvent drops that level type and no play counter applies.
    /// </summary>
    public void LevelStarted(LevelInfo levelinfo) {
        Dictionary<string, object> data = new Dictionary<string, object>();

        if (levelinfo.Type == LevelType.LocalWorkshop) {
            SendEvent("Edit_Started", data);
            return;
        }

        // This first-play check must run before the counter is incremented below, or it would
        // never read zero. Story levels are keyed by OpenedPageIndex + 1, so list index 0 is story
        // level 1.
        if (levelinfo.Type == LevelType.Story && SaveLoadManager.Instance.HasPlayedStory(levelinfo.OpenedPageIndex + 1) == 0) {
            _SendLevelBasedEvent("Lvl_Started_First", levelinfo, false);
        }
        else if (levelinfo.Type == LevelType.DailyChallenge && SaveLoadManager.Instance.HasPlayedDaily(levelinfo.GUID) == 0) {
            // A daily level's first play sends no first-time event; it only updates the level's
            // attempt count before the plain start event.
            levelinfo.IncrementDailyAttempts();
            levelinfo.DailyAttempts++;
        }
                  
        _SendLevelBasedEvent("Lvl_Started", levelinfo, false);

        if (levelinfo.Type == LevelType.Story) {
            SaveLoadManager.Instance.IncHasPlayedStory(levelinfo.OpenedPageIndex + 1);
        }
        else if (levelinfo.Type == LevelType.DailyChallenge) {
            SaveLoadManager.Instance.IncHasPlayedDaily(levelinfo.GUID);
        }
    }

    /// <summary>
    /// Only story levels get a first-failure event. Failure events carry level and game minutes,
    /// and the story failure counter is bumped after both sends.
    /// </summary>
    public void LevelFailed(LevelInfo levelInfo) {
        if (levelInfo.Type == LevelType.Story && SaveLoadManager.Instance.HasFailedStory(levelInfo.OpenedPageIndex + 1) == 0) {
            _SendLevelBasedEvent("Lvl_Failed_First", levelInfo, false);
        }

        _SendLevelBasedEvent("Lvl_Failed", levelInfo, true);

        if (levelInfo.Type == LevelType.Story) {
            SaveLoadManager.Instance.IncHasFailedStory(levelInfo.OpenedPageIndex + 1);
        }
    }

    /// <summary>
    /// Whether this is the first completion comes from the caller, not from a stored counter. Story
    /// levels also send an event whose name carries the StoryPage value and the GUID; it goes
    /// through SendEvent without level data.
    /// </summary>
    public void LevelPerfect(LevelInfo levelInfo, bool first) {
        if (first) {
            _SendLevelBasedEvent("Lvl_Complete_First", levelInfo, false);
            levelInfo.Completes++;
        }

        _SendLevelBasedEvent("Lvl_Complete", levelInfo, true);

        if (levelInfo.Type == LevelType.Story) {
            SendEvent("Lvl_Complete_" + levelInfo.StoryPage + "_" + levelInfo.GUID);
        }
    }

    /// <summary>
    /// An arrival type other than Full, Mini or Prompt adds no Via key. Stages are bucketed: 3
    /// becomes "H 3", and anything from 10 up becomes "H 10+".
    /// </summary>
    public void HintUsed(int hintStage, HintArrivalType arrivalType, LevelInfo levelInfo) {
        Dictionary<string, object> info = new Dictionary<string, object>();

        switch (arrivalType) {
            case HintArrivalType.Full:
                AddOrUpdate(info, "Via", "Menu");
                break;
            case HintArrivalType.Mini:
                AddOrUpdate(info, "Via", "Next");
                break;
            case HintArrivalType.Prompt:
                AddOrUpdate(info, "Via", "Prompt");
                break;
        }

        if (hintStage < 10) {
            AddOrUpdate(info, "Hint", "H " + hintStage);
        } else {
            AddOrUpdate(info, "Hint", "H 10+");
        }

        AddOrUpdate(info, "LevelMoveCount", levelInfo.MoveCount);

        _SendLevelBasedEvent("HintUsed", levelInfo, true, info);

        // A persisted flag guards the first-use event, so it is sent once per saved state. It
        // reuses the same dictionary, which already holds the level and minute keys added by the
        // previous send.
        if (!SaveLoadManager.Instance.AnaGetHintFirstUsed()) {
            SaveLoadManager.Instance.AnaSetHintFirstUsed();
            _SendLevelBasedEvent("HintUsed_FIRST", levelInfo, true, info);
        }
    }

    /// <summary>
    /// Unlike HintsPurchased, this maps AdPrompt to a Via value. With a null levelInfo no event is
    /// sent, since _SendLevelBasedEvent returns early, yet the watched-ad counter is still bumped.
    /// </summary>
    public void HintsAdWatched(int hintCount, HintArrivalType arrivalType, LevelInfo levelInfo) {
        Dictionary<string, object> info = new Dictionary<string, object>();

        switch (arrivalType) {
            case HintArrivalType.Full:
                AddOrUpdate(info, "Via", "Menu");
                break;
            case HintArrivalType.Mini:
                AddOrUpdate(info, "Via", "Next");
                break;
            case HintArrivalType.Prompt:
                AddOrUpdate(info, "Via", "Prompt");
                break;
            case HintArrivalType.AdPrompt:
                AddOrUpdate(info, "Via", "AdPrompt");
                break;
        }

        // levelInfo is null when the video is watched outside a puzzle, as in HintsPurchased.
        if (levelInfo != null) {
            AddOrUpdate(info, "LevelMoveCount", levelInfo.MoveCount);
        }

        if (SaveLoadManager.Instance.HasWatchedAdHints() == 0) {
            _SendLevelBasedEvent("HintAdWatched_First", levelInfo, true, info);
        }

        SaveLoadManager.Instance.IncHasWatchedAdHints();

        _SendLevelBasedEvent("HintAdWatched", levelInfo, true, info);
    }

    public void HintsPurchased(int hintCount, HintArrivalType arrivalType, LevelInfo levelInfo) {
        Dictionary<string, object> info = new Dictionary<string, object>();

        switch (arrivalType) {
            case HintArrivalType.Full:
                AddOrUpdate(info, "Via", "Menu");
                break;
            case HintArrivalType.Mini:
                AddOrUpdate(info, "Via", "Next");
                break;
            case HintArrivalType.Prompt:
                AddOrUpdate(info, "Via", "Prompt");
                break;
        }

        AddOrUpdate(info, "HintsPurchased", "COUNT " + hintCount);

        if (levelInfo != null) {
            AddOrUpdate(info, "LevelMoveCount", levelInfo.MoveCount);
        }

        AddOrUpdate(info, "WaitingForAd", SaveLoadManager.Instance.SecondsUtilAd() > 0);

        // Two separate first-purchase guards run here, a purchase counter and a persisted flag,
        // and each sends its own first-time event.
        if (SaveLoadManager.Instance.HasPurchasedHints() == 0) {
            _SendLevelBasedEvent("HintsPurchased_First", levelInfo, true, info);
        }

        SaveLoadManager.Instance.IncHasPurchasedHints();

        _SendLevelBasedEvent("HintsPurchased", levelInfo, true, info);

        if (!SaveLoadManager.Instance.AnaGetHintFirstBuy()) {
            SaveLoadManager.Instance.AnaSetHintFirstBuy();
            _SendLevelBasedEvent("HintsPurchased_FIRST", levelInfo, true, info);            
        }

        // The name embeds the count and the group: 5 hints in group B gives
        // "6_HintsPurchased_COUNT:5_GROUP:B" once SendEvent adds its prefix.
        _SendLevelBasedEvent("HintsPurchased_COUNT:" + hintCount + "_GROUP:" + SaveLoadManager.Instance.ABData().GetTestGroup(), levelInfo, true, info);
    }

    /// <summary>
    /// Drops the event for a null level and for workshop and admin-edit levels. Otherwise it fills
    /// the shared keys and hands off to SendEvent, which still applies the game-started gate.
    /// </summary>
    private void _SendLevelBasedEvent(string eventName, LevelInfo levelInfo, bool sendTime = false, Dictionary<string, object> info = null) {
        if (levelInfo == null) {
            return;
        }

        if (levelInfo.Type == LevelType.LocalWorkshop || levelInfo.Type == LevelType.AdminEdit) {
            return;
        }

        if (info == null) {
            info = new Dictionary<string, object>();
        }

        if (sendTime) {
            // Mathf.RoundToInt rounds halves to even: 90 seconds is 1.5 minutes and sends 2, and
            // 150 seconds is 2.5 minutes and also sends 2.
            AddOrUpdate(info, "Level Minutes", Mathf.RoundToInt(levelInfo.GetSecondsSpend() / 60.0f));
            AddOrUpdate(info, "Game Minutes", Mathf.RoundToInt(SaveLoadManager.Instance.GetGameSecondsSpend() / 60.0f));
        }

        // Story and daily levels get a 1-based number from OpenedPageIndex, so index 0 sends "L 1"
        // or "D 1". User-level types get only a type label, and any other type adds neither.
        switch (levelInfo.Type) {
            case LevelType.Story:
                int storyLevelNumber = levelInfo.OpenedPageIndex + 1;
                AddOrUpdate(info, "Level", "L " + storyLevelNumber);
                AddOrUpdate(info, "LevelType", "Story");
                break;

            case LevelType.DailyChallenge:
                int dailyNumber = levelInfo.OpenedPageIndex + 1;
                AddOrUpdate(info, "Day", "D " + dailyNumber);
                AddOrUpdate(info, "LevelType", "Daily");
                break;

            case LevelType.Favourites:
                AddOrUpdate(info, "LevelType", "User_Favourites");
                break;

            case LevelType.OnlineLatest:
                AddOrUpdate(info, "LevelType", "User_Latest");
                break;

            case LevelType.OnlinePopular:
                AddOrUpdate(info, "LevelType", "User_Popular");
                break;

            case LevelType.OnlineUser:
                AddOrUpdate(info, "LevelType", "User_Profile");
                break;
        }

        SendEvent(eventName, info);
    }

    /// <summary>
    /// Example: ("Sound", true) sends "6_Setting_Sound_Enabled".
    /// </summary>
    public void SettingChanged(string settingName, bool value) {
        if (value) {
            SendEvent("Setting_" + settingName + "_Enabled");
        }
        else {
            SendEvent("Setting_" + settingName + "_Disabled");
        }
    }

    /// <summary>
    /// The first-time check reads the counter before it is bumped, so Publish_Started_First goes
    /// out only when the stored count is 0. Add is safe here because the dictionary is new.
    /// </summary>
    public void PublishStarted() {
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic.Add("Game Minutes", Mathf.RoundToInt(SaveLoadManager.Instance.GetGameSecondsSpend() / 60.0f));

        if (SaveLoadManager.Instance.HasPublishStarted() == 0) {
            SendEvent("Publish_Started_First", dic);
        }

        SaveLoadManager.Instance.IncHasPublishStarted();

        SendEvent("Publish_Started", dic);
    }

    public void PublishUploading() {
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic.Add("Game Minutes", Mathf.RoundToInt(SaveLoadManager.Instance.GetGameSecondsSpend() / 60.0f));

        SendEvent("Publish_Uploading", dic);
    }

    public void PublishSuccess() {
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic.Add("Game Minutes", Mathf.RoundToInt(SaveLoadManager.Instance.GetGameSecondsSpend() / 60.0f));

        SendEvent("Publish_Success", dic);
    }

    /// <summary>
    /// Passes overrideStart so the event is sent even before InformGameStarted.
    /// </summary>
    public void ChangedTestGroup(string testGroup) {
        SendEvent("JoinedTestGroup_" + testGroup, null, true);
    }

    /// <summary>
    /// Sets the value whether or not the key exists, avoiding the exception Dictionary.Add throws
    /// on a duplicate key.
    /// </summary>
    private void AddOrUpdate(Dictionary<string, object> info, string key, object value) {
        if (info.ContainsKey(key)) {
            info[key] = value;
        }
        else {
            info.Add(key, value);
        }
    }
}
