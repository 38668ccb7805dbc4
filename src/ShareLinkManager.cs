/*
 * Creates and opens shareable deep links for levels through Branch, and routes incoming links to
 * the right screen. ShareLink chooses a LinkType, stores the level, flag and callback in fields,
 * and starts DoShareSocial. That step reuses or uploads a screenshot through a Parse ShareInfo
 * row, then asks Branch for a short URL. The finished link is handed to Update, which opens the
 * share sheet. EndWithCallback closes the waiting popup and reports the result. On the receiving
 * side, the Branch session callback only sets flags, and Update later turns them into GotoShare
 * navigation or an AR start.
 */
using UnityEngine;
using I2.Loc;

using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

using Parse;

using LandeTor;

public class ShareLinkManager : MonoBehaviour
{
    /// <summary>
    /// Selects the copy, the analytics feature and the deep-link screen of a share; ShareLink
    /// promotes puzzle types to Complete by badge and to Personal when the sharer made the puzzle.
    /// </summary>
    public enum LinkType
    {
        Puzzle_Complete,
        Puzzle_Other,

        Personal,

        Daily_Complete,
        Daily_Other
    }

    /// <summary>
    /// State of the share in progress, set by ShareLink and read by the async steps instead of
    /// being passed as parameters.
    /// </summary>
    LevelInfo _currentInfo;
    bool _currentDaily;
    Action<bool> _currentCallback;

    LinkType _currentLinkType;

    /// <summary>
    /// Filled by the short-link callback; Update acts once both link fields are non-null, then
    /// clears all three.
    /// </summary>
    BranchUniversalObject _mainThreadUniversalObject;
    BranchLinkProperties _mainThreadLinkProperties;

    Action<bool> _mainThreadCallback;

    OverlayInfo _waitingPopup;

    /// <summary>
    /// Set by the session callback and consumed in Update, so navigation starts from the update
    /// loop rather than inside the Branch callback.
    /// </summary>
    string _gotoPuzzleWhenReady;
    bool _gotoARWhenReady;
    /// <summary>
    /// Read by Update together with the puzzle id; with its default, Puzzle_Complete, DoGotoShare
    /// takes the UserLevelsScreen branch.
    /// </summary>
    LinkType _gotoLinkTypeWhenReady;

    /// <summary>
    /// Throttle: a share is refused while less than _shareMinTime seconds have passed. Starting at
    /// 5 lets the first share through; after a share it resets to 0, and Update adds frame time
    /// until it reaches 1, about 60 frames at 60 fps.
    /// </summary>
    float _shareMinTime = 1f;
    float _shareTimeSince = 5f;

    /// <summary>
    /// Only one navigation coroutine runs at a time; GotoShare stops the previous one.
    /// </summary>
    Coroutine _currentGoto;

    void Start()
    {
    	
    }

    /// <summary>
    /// Branch sessions start only on iPhone and Android, and not in the demo-without-sharing mode.
    /// </summary>
    public void StartBranch()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
        {
            if(CodeManager.Instance.CodeDemoNoShare() == false)
            {
                Branch.initSession(CallbackWithBranchUniversalObject);
            }
        }
    }

    void CallbackWithBranchUniversalObject(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, string error)
    {
        if (error != null)
        {
            Debug.LogError("Branch Error: " + error);
        }
        else
        {
            Debug.Log("Branch initialization completed: ");
            Debug.Log ("Universal Object: " + universalObject.ToJsonString ());
            Debug.Log ("Link Properties: " + linkProperties.ToJsonString ());

            // Only one key is acted on, checked in the order puzzle, then Mode, then URLCode.
            if(universalObject.metadata != null)
            {
                if(universalObject.metadata.ContainsKey("puzzle"))
                {
                    string puzzleID = universalObject.metadata["puzzle"];

                    _gotoPuzzleWhenReady = puzzleID;
                }
                else if(universalObject.metadata.ContainsKey("Mode"))
                {
                    string mode = universalObject.metadata["Mode"];

                    Debug.Log("Link Mode: " + mode);

                    // Only the value AR triggers anything; other modes are only logged.
                    if(mode == "AR")
                    {
                        _gotoARWhenReady = true;
                    }
                }
                else if(universalObject.metadata.ContainsKey("URLCode"))
                {
                    string codes = universalObject.metadata["URLCode"];

                    Debug.Log("URL codes: " + codes);

                    if(codes != null)
                    {
                        // Several codes arrive in one value separated by '&'; for "a&b", URLCode
                        // is called with "a" and then "b".
                        string[] individualCodes = codes.Split(new char[]{'&'});

                        if(individualCodes != null)
                        {
                            foreach(string singleCode in individualCodes)
                            {
                                CodeManager.Instance.URLCode(singleCode);
                            }
                        }
                    }
                }
            }
        }
    }

    public void GotoShare(string puzzleID, LinkType type)
    {
        if(_currentGoto != null)
        {
            StopCoroutine(_currentGoto);
        }

        _currentGoto = StartCoroutine(DoGotoShare(puzzleID, type));
    }

    IEnumerator DoGotoShare(string puzzleID, LinkType type)
    {
        // Any level open on the level select or daily screen is closed first, and the coroutine
        // waits frame by frame until IsLevelUp clears.
        var levelScreen = GameObject.FindObjectOfType<LandeTor.AbstractLevelSelectScreen>();

        if(levelScreen != null)
        {
            if(levelScreen.IsLevelUp)
            {
                levelScreen.CloseLevel(false);
            }

            while(levelScreen.IsLevelUp)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        var levelScreen2 = GameObject.FindObjectOfType<LandeTor.DailyChallengeScreen>();

        if(levelScreen2 != null)
        {
            if(levelScreen2.IsLevelUp)
            {
                levelScreen2.CloseLevel(false);
            }

            while(levelScreen2.IsLevelUp)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        // History is cleared so the shared screen does not stack on top of the previous
        // navigation.
        AbstractSingleton<MenuManager>.Instance.ClearTrueHistory();

        _startWaitingPopup(true);

        SObject data = new SObject();
        data.AddString("shareCode", puzzleID);

        // Flipped by the transition-complete callback; the loop below holds the coroutine until
        // then, keeping the waiting popup up during the slide.
        bool waitingForTransition = true;

        // Personal goes to UserProfileScreen, the daily types go to DailyChallengeScreen, and the
        // puzzle types go to UserLevelsScreen, each receiving the code under shareCode.
        if(type == LinkType.Personal)
        {
            AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(UserProfileScreen), TransitionType.SlideFromBottom, 
                data, 
                () =>
                {
                    waitingForTransition = false;
                }, null, 0.1f);
        }
        else if(type == LinkType.Daily_Complete || type == LinkType.Daily_Other)
        {
            AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(DailyChallengeScreen), TransitionType.SlideFromBottom, 
                data, 
                () =>
                {
                    waitingForTransition = false;
                }, null, 0.1f);
        }
        else
        {
            AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(UserLevelsScreen), TransitionType.SlideFromBottom, 
                data, 
                () =>
                {
                    waitingForTransition = false;
                }, null, 0.1f);
        }

        while(waitingForTransition)
        {
            yield return new WaitForEndOfFrame();
        }

        if(_waitingPopup != null)
        {
            SingletonPrefab<OverlayManager>.Instance.CancelOverlay(_waitingPopup);
            _waitingPopup = null;
        }

        // Players who have not seen the Story tutorial are offered it; button index 1, the second
        // label, opens StoryScreen, and index 0 only dismisses.
        if(AbstractSingleton<SaveLoadManager>.Instance.TutorialSectionSeen(TutorialSection.Story) == false)
        {
            OverlayInfo installInfo = new OverlayInfo(
                ScriptLocalization.Get("_INSTALL_SHARE_TITLE"), 
                ScriptLocalization.Get("_INSTALL_SHARE_BODY"),
                new string[] 
                { 
                    ScriptLocalization.Get("_INSTALL_SHARE_NO"), 
                    ScriptLocalization.Get("_INSTALL_SHARE_YES")
                }, 
                (int button) =>
                {
                    if(button == 1)
                    {
                        AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(StoryScreen), TransitionType.SlideFromBottom);
                    }
                }
            );

            SingletonPrefab<OverlayManager>.Instance.QueueOverlay(installInfo);
        }
    }

    /// <summary>
    /// Runs work deferred from callbacks: pending puzzle navigation, the AR start, the share
    /// throttle timer and a ready share sheet.
    /// </summary>
    void Update()
    {
        if(_gotoPuzzleWhenReady != null)
        {
            string puzzleID = _gotoPuzzleWhenReady;
            var linkType = _gotoLinkTypeWhenReady;

            // Cleared before GotoShare so each incoming link navigates once.
            _gotoPuzzleWhenReady = null;

            GotoShare(puzzleID, linkType);
        }

        if(_gotoARWhenReady)
        {
            _gotoARWhenReady = false;

            ARPuzzleManager.StartAR(true);
        }

        if(_shareTimeSince < _shareMinTime)
        {
            _shareTimeSince += Time.deltaTime;
        }

        // Branch.shareLink runs only on mobile, but on every platform the callback gets true and
        // the fields are cleared.
        if(_mainThreadUniversalObject != null && _mainThreadLinkProperties != null)
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            {
                Branch.shareLink(_mainThreadUniversalObject, _mainThreadLinkProperties, _mainThreadUniversalObject.contentDescription, null);
            }

            if(_mainThreadCallback != null)
            {
                _mainThreadCallback(true);
            }

            _mainThreadUniversalObject = null;
            _mainThreadLinkProperties = null;
            _mainThreadCallback = null;
        }
    }

    /// <summary>
    /// On Android, and in demo mode (which shows a notice instead), this returns without invoking
    /// callback; inside the throttle window it calls callback(false).
    /// </summary>
    public void ShareLink(LevelInfo info, bool daily, Action<bool> callback)
    {
        if(Application.platform == RuntimePlatform.Android)
        {
            return;
        }

        if(CodeManager.Instance.CodeDemoNoShare())
        {
            OverlayInfo overlay = new OverlayInfo(ScriptLocalization.Get("_LS_SHARE"), ScriptLocalization.Get("_DEMO_FEATURE"), 
                new string[] 
                { 
                    ScriptLocalization.Get("_POPB_CONTINUE")
                }
            );

            SingletonPrefab<OverlayManager>.Instance.QueueOverlay(overlay);

            return;
        }

        if(_shareTimeSince < _shareMinTime)
        {
            callback(false);

            return;
        }

        _shareTimeSince = 0f;

        // Example: daily with badge 3 gives Daily_Complete, and non-daily with badge 3 gives
        // Puzzle_Complete. That becomes Personal when the signed-in user's ObjectId equals
        // info.UserGUID. Daily shares never become Personal.
        LinkType type = daily ? LinkType.Daily_Other : LinkType.Puzzle_Other;

        if(AbstractSingleton<SaveLoadManager>.Instance.ScoreBadgeForGUID(info.GetScoreGUID(), info.MoveCount) == 3)
        {
            if(type == LinkType.Daily_Other)
            {
                type = LinkType.Daily_Complete;
            }

            if(type == LinkType.Puzzle_Other)
            {
                type = LinkType.Puzzle_Complete;
            }
        }

        if (type == LinkType.Puzzle_Other || type == LinkType.Puzzle_Complete)
        {
            ParseUser currentUser = ParseUser.CurrentUser;

            if (currentUser != null && currentUser.ObjectId == info.UserGUID)
            {
                type = LinkType.Personal;
            }
        }

        // Stored before DoShareSocial because the later steps read these fields; a second
        // ShareLink in the middle of a flow replaces them.
        _currentInfo = info;
        _currentDaily = daily;
        _currentCallback = callback;

        _currentLinkType = type;

        DoShareSocial();
    }

    /// <summary>
    /// Maps a dialog button index: 1 is the image share, 0 is the social share, and any other index
    /// does nothing.
    /// </summary>
    void OnShareSelect(int button)
    {
        switch(button)
        {
            case 1: // Image
                DoShareImage();
                break;

            case 0: // Social
                DoShareSocial();
                break;
        }
    }

    /// <summary>
    /// Builds the same link and analytics as the social path, but finishes once a short URL is
    /// made, with no share sheet; the callback only fires on iPhone and Android.
    /// </summary>
    void DoShareImage()
    {
        _startWaitingPopup();

        BranchUniversalObject universalObject = new BranchUniversalObject();
        BranchLinkProperties linkProperties = new BranchLinkProperties();

        SetupShareLink(universalObject, linkProperties);

        Dictionary<string, object> analyticsData = new Dictionary<string, object> ();
        analyticsData.Add("Mode", linkProperties.feature);

        // First_Share is sent only while the saved share count is still 0; the count is raised on
        // every share.
        if(AbstractSingleton<SaveLoadManager>.Instance.HasSharedURL() == 0)
        {
            AbstractSingleton<AnalyticsManager>.Instance.SendEvent("First_Share", analyticsData);
        }

        AbstractSingleton<SaveLoadManager>.Instance.IncHasSharedURL();
        AbstractSingleton<AnalyticsManager>.Instance.SendEvent("Share_Image", analyticsData);

        AbstractSingleton<Photobooth>.Instance.GenerateScreenshotShareable(1, this, _currentLinkType, _currentInfo, (bytes) =>
        {
            Debug.Log("Got Screenshot to Share: " + (bytes == null ? 0 : bytes.Length) + " bytes");

            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            {
                Branch.getShortURL(universalObject, linkProperties, (url, error) =>
                {
                    if (error != null)
                    {
                        EndWithCallback(false);
                    }
                    else
                    {
                        EndWithCallback(true);
                    }
                });
            }
        });
    }

    /// <summary>
    /// Looks up a ShareInfo row for this puzzle. An existing image URL is reused; otherwise a
    /// screenshot is generated and uploaded first.
    /// </summary>
    void DoShareSocial()
    {
        Debug.Log("DoShareSocial");

		_startWaitingPopup();

		BranchUniversalObject universalObject = new BranchUniversalObject();
        BranchLinkProperties linkProperties = new BranchLinkProperties();

        SetupShareLink(universalObject, linkProperties);

        Dictionary<string, object> analyticsData = new Dictionary<string, object> ();
        analyticsData.Add("Mode", linkProperties.feature);

        if(AbstractSingleton<SaveLoadManager>.Instance.HasSharedURL() == 0)
        {
            AbstractSingleton<AnalyticsManager>.Instance.SendEvent("First_Share", analyticsData);
        }

        AbstractSingleton<SaveLoadManager>.Instance.IncHasSharedURL();
        AbstractSingleton<AnalyticsManager>.Instance.SendEvent("Share_Social", analyticsData);

        ParseQuery<ParseObject> query = new ParseQuery<ParseObject>("ShareInfo");
        query = query.WhereEqualTo("Puzzle", _currentInfo.GUID);

        query.FirstAsync().ContinueWith(t =>
        {
            var task = t;

            // A fault, a cancellation or no row all lead to generating a new image.
            if(t.IsFaulted || t.IsCanceled || task.Result == null)
            {
                _continueShareiMessageGenerate(universalObject, linkProperties);
            }
            else
            {
                ParseObject shareInfo = task.Result;

                ParseFile imageFile = shareInfo.Get<ParseFile>("Image");

                if(imageFile == null || imageFile.Url == null || imageFile.Url.ToString().Length == 0)
                {
                    _continueShareiMessageGenerate(universalObject, linkProperties);
                }
                else
                {
                    _continueShareiMessageURL(imageFile.Url.ToString(), universalObject, linkProperties);
                }
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// Uploads the screenshot as a JPEG ParseFile inside a new ShareInfo row keyed by the puzzle
    /// GUID. After the save, the file's Url becomes the link image, and later shares of the same
    /// puzzle find this row in DoShareSocial.
    /// </summary>
    void _continueShareiMessageGenerate(BranchUniversalObject universalObject, BranchLinkProperties linkProperties)
    {
        Debug.Log("_continueShareiMessageGenerate");

        AbstractSingleton<Photobooth>.Instance.GenerateScreenshotShareable(2, this, _currentLinkType, _currentInfo, (bytes) =>
        {
            ParseFile pf = new ParseFile(_currentInfo.GUID, bytes, "image/jpeg");

            ParseObject shareInfo = new ParseObject("ShareInfo");

            shareInfo.Add("Image", pf);
            shareInfo.Add("Puzzle", _currentInfo.GUID);

            shareInfo.SaveAsync().ContinueWith(ct =>
            {
                // A failed save, or a file with no URL after saving, ends the share with false.
                if(ct.IsFaulted || ct.IsCanceled)
                {
                    EndWithCallback(false);
                }
                else if(pf == null || pf.Url == null || pf.Url.ToString().Length == 0)
                {
                    EndWithCallback(false);
                }
                else
                {
                    _continueShareiMessageURL(pf.Url.ToString(), universalObject, linkProperties);
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        });
    }

    /// <summary>
    /// Puts the image URL on the link and requests a short URL on mobile; on other platforms
    /// nothing further runs, so the callback is not called.
    /// </summary>
    void _continueShareiMessageURL(string imageURL, BranchUniversalObject universalObject, BranchLinkProperties linkProperties)
    {
        // Rewrites one fixed host segment of the URL into a form with an explicit port before it
        // is used as the link image.
        imageURL = imageURL.Replace("data.backend.example/parse", "data.backend.example:1337/parse");

        Debug.Log("_continueShareiMessageURL");

        universalObject.imageUrl = imageURL;

        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
        {
            // A made link is handed to Update, which opens the share sheet on the main thread and
            // ends the flow there.
            Branch.getShortURL(universalObject, linkProperties, (url, error) =>
            {
                if (error != null)
                {
                    EndWithCallback(false);
                }
                else
                {
                    _mainThreadCallback = EndWithCallback;
                    _mainThreadLinkProperties = linkProperties;
                    _mainThreadUniversalObject = universalObject;
                }
            });
        }
    }

    /// <summary>
    /// Cancels any popup already shown so that only one waiting overlay exists; fullFade queues it
    /// with a 1 second fade.
    /// </summary>
    void _startWaitingPopup(bool fullFade = false)
    {
        if(_waitingPopup != null)
        {
            SingletonPrefab<OverlayManager>.Instance.CancelOverlay(_waitingPopup);
        }

        SObject popupData = new SObject();
        popupData.AddString("title", ScriptLocalization.Get("_START_LOADING"));

        _waitingPopup = new OverlayInfo("KamiPopupWaiting", popupData);

        if(fullFade)
        {
            SingletonPrefab<OverlayManager>.Instance.QueueOverlay(_waitingPopup, new PopupSettings(PopupAnim.Fade, 1f));
        }
        else
        {
            SingletonPrefab<OverlayManager>.Instance.QueueOverlay(_waitingPopup);
        }
    }

    /// <summary>
    /// Each share gets a fresh canonical identifier. The puzzle metadata entry is what
    /// CallbackWithBranchUniversalObject reads when the link is opened, and a screen entry is added
    /// for daily and profile shares.
    /// </summary>
    void SetupShareLink(
        BranchUniversalObject universalObject, 
        BranchLinkProperties linkProperties)
    {
        universalObject.canonicalIdentifier = System.Guid.NewGuid().ToString();
        universalObject.metadata.Add("puzzle", _currentInfo.GUID);

        switch(_currentLinkType) 
        {
            case LinkType.Puzzle_Complete :
                // Random.Range with ints excludes the upper bound, so the title key ends in 1, 2
                // or 3, such as _SOCIALTITLE_OTHER2.
                universalObject.title = ScriptLocalization.Get("_SOCIALTITLE_OTHER" + UnityEngine.Random.Range(1, 4));
                universalObject.contentDescription = ScriptLocalization.Get("_SOCIALSHARE_DONE");
                linkProperties.feature = "Share_Complete";
                break;
                
            case LinkType.Puzzle_Other :
                universalObject.title = ScriptLocalization.Get("_SOCIALTITLE_OTHER" + UnityEngine.Random.Range(1, 4));
                universalObject.contentDescription = ScriptLocalization.Get("_SOCIALSHARE_OTHER");
                linkProperties.feature = "Share_Other";
                break;

            case LinkType.Daily_Complete :
                universalObject.title = ScriptLocalization.Get("_SOCIALTITLE_OTHER" + UnityEngine.Random.Range(1, 4));
                universalObject.contentDescription = ScriptLocalization.Get("_SOCIALSHARE_DAILYDONE");
                universalObject.metadata.Add("screen", "daily");
                linkProperties.feature = "Daily_Complete";
                break;
                
            case LinkType.Daily_Other :
                universalObject.title = ScriptLocalization.Get("_SOCIALTITLE_OTHER" + UnityEngine.Random.Range(1, 4));
                universalObject.contentDescription = ScriptLocalization.Get("_SOCIALSHARE_DAILYOTHER");
                universalObject.metadata.Add("screen", "daily");
                linkProperties.feature = "Daily_Other";
                break;
                
            case LinkType.Personal :
                universalObject.title = ScriptLocalization.Get("_SOCIALTITLE_MINE");
                universalObject.contentDescription = ScriptLocalization.Get("_SOCIALSHARE_MINE");
                universalObject.metadata.Add("screen", "profile");
                linkProperties.feature = "Share_Personal";
                break;
        }

        // Any [NUM] in the description becomes the move count; with MoveCount 12, "[NUM]" becomes
        // "12".
        universalObject.contentDescription = universalObject.contentDescription.Replace("[NUM]", "" + _currentInfo.MoveCount);
    }

    /// <summary>
    /// Closes the waiting popup and invokes the stored callback once; clearing it means a repeated
    /// end does not call it again.
    /// </summary>
    void EndWithCallback(bool result)
    {
        if(_waitingPopup != null)
        {
            SingletonPrefab<OverlayManager>.Instance.CancelOverlay(_waitingPopup);
            _waitingPopup = null;
        }

        if(_currentCallback != null)
        {
            _currentCallback(result);
            _currentCallback = null;
        }
    }
}
