/*
 * Manages rewarded-video and interstitial ads through the ad SDK, and schedules the daily local
 * notifications. Each ad format goes through the same cycle: a Request method sets a requesting
 * flag, the SDK answers through OnAdAvailable, OnAdNotAvailable or OnRequestFail, and a Show
 * method starts the cached ad and sets a showing flag. OnAdStarted drops the cached ad, and
 * OnAdFinished clears the showing flag, restores music and reports the result. Cached ads older
 * than 4.5 minutes are discarded before they are shown or requested again. Eligibility checks read
 * progress, purchase and A/B settings from SaveLoadManager.
 */
using UnityEngine;
using I2.Loc;
using FyberPlugin;

public class AdvertManager : SingletonBehaviour<AdvertManager>
{
	/// <summary>
	/// Ad returned by the SDK and not yet started. It is nulled when it starts, is reported
	/// unavailable, or goes stale.
	/// </summary>
	Ad _adRewardVideo;
	Ad _adInterstitial;

	bool _requestingAdRewardVideo = false;
	bool _requestingAdInterstitial = false;
	/// <summary>
	/// Caller's result callback for the rewarded video in progress. It is called once with true or
	/// false and then cleared.
	/// </summary>
	System.Action<bool> _hintCallback;
	bool _showingRewardVideo = false;
	bool _showingInterstitial = false;
	LevelInfo _cameFromPuzzle;
	HintArrivalType _cameFromVia;
	/// <summary>
	/// The time each ad arrived. The default value lies far in the past, so before any ad arrives
	/// every age check treats the slot as expired.
	/// </summary>
	System.DateTime _adRewardVideoTime = new System.DateTime();
	System.DateTime _adInterstitialTime = new System.DateTime();

	protected override void Awake()
	{
		string appId = "YOUR_FYBER_APP_ID";
		// Manual precaching means ads are fetched only by the explicit RequestRewardVideo and
		// RequestInterstitial calls.
		Fyber.With(appId).WithSecurityToken("YOUR_FYBER_SECURITY_TOKEN").WithManualPrecaching().Start();
		ResetLocalPush();
		base.Awake();
	}

	protected override void OnEnable()
	{
		FyberCallback.NativeError += OnNativeExceptionReceivedFromSDK;
		FyberCallback.VirtualCurrencySuccess += OnCurrencyResponse;
		FyberCallback.VirtualCurrencyError += OnCurrencyErrorResponse;
		FyberCallback.AdAvailable += OnAdAvailable;
		FyberCallback.AdNotAvailable += OnAdNotAvailable;
		FyberCallback.RequestFail += OnRequestFail;
		FyberCallback.AdStarted += OnAdStarted;
		FyberCallback.AdFinished += OnAdFinished;
		// Subscriptions are removed in OnDisable so the SDK's static events stop calling this
		// instance once it is disabled.
		base.OnEnable();
	}

	void OnDisable()
	{
		FyberCallback.NativeError -= OnNativeExceptionReceivedFromSDK;
		FyberCallback.VirtualCurrencySuccess -= OnCurrencyResponse;
		FyberCallback.VirtualCurrencyError -= OnCurrencyErrorResponse;
		FyberCallback.AdAvailable -= OnAdAvailable;
		FyberCallback.AdNotAvailable -= OnAdNotAvailable;
		FyberCallback.RequestFail -= OnRequestFail;
		FyberCallback.AdStarted -= OnAdStarted;
		FyberCallback.AdFinished -= OnAdFinished;
	}

	public void AskDailyNote()
	{
		if(AbstractSingleton<SaveLoadManager>.Instance.GetDailyNoteAsked() == false)
		{
			// The question is asked only once. Either button marks it asked: button 0 turns daily
			// notes off, and button 1 turns them on and reschedules.
			SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo(ScriptLocalization.Get("_NOTI_DAY_ASK_TITLE"), ScriptLocalization.Get("_NOTI_DAY_ASK_BODY"), new string[]{ ScriptLocalization.Get("_NOTI_DAY_ASK_NO"), ScriptLocalization.Get("_NOTI_DAY_ASK_YES") }, (button) => {
				AbstractSingleton<SaveLoadManager>.Instance.SetDailyNoteAsked();
				if(button == 0)
				{
					AbstractSingleton<SaveLoadManager>.Instance.SetDailyNoteOff();
				}
				else if(button == 1)
				{
					AbstractSingleton<SaveLoadManager>.Instance.SetDailyNoteOn();
					AdvertManager.Instance.ResetLocalPush();
				}
			}));
		}
	}

	public void ResetLocalPush()
	{
		Debug.Log("ResetLocalPush");
		// Cancelling all three IDs first means each call restarts the schedule from now without
		// stacking duplicates. When daily notes are off, the cancellation alone leaves nothing
		// scheduled.
		LocalNotification.CancelNotification(1);
		LocalNotification.CancelNotification(2);
		LocalNotification.CancelNotification(3);
		if(AbstractSingleton<SaveLoadManager>.Instance.GetDailyNoteOn() == true)
		{
			SendPush(1, ScriptLocalization.Get("_NOTI_1_TITLE"), ScriptLocalization.Get("_NOTI_1_MESSAGE"), 47.0f);
			SendPush(2, ScriptLocalization.Get("_NOTI_2_TITLE"), ScriptLocalization.Get("_NOTI_2_MESSAGE"), 119.0f);
			SendPush(3, ScriptLocalization.Get("_NOTI_3_TITLE"), ScriptLocalization.Get("_NOTI_3_MESSAGE"), 671.0f);
		}
	}

	void SendPush(int id, string title, string body, float hours)
	{
		// Hours are converted to milliseconds and rounded. For example, 47 hours gives 47 ×
		// 3,600,000 = 169,200,000 ms.
		LocalNotification.SendNotification(id, (long)System.Math.Round(hours*60.0*60.0*1000), title, body, new Color32(0xff, 0x44, 0x44, 255), false, false, false, "app_icon");
	}

	public void OnNativeExceptionReceivedFromSDK(string message){
	}

	void OnAdAvailable(Ad ad) {
		switch(ad.AdFormat) {
			case AdFormat.REWARDED_VIDEO:
				// Clearing the requesting flag lets the matching Request method ask again later.
				// The timestamp starts the 4.5-minute staleness window.
				_requestingAdRewardVideo = false;
				_adRewardVideo = ad;
				_adRewardVideoTime = System.DateTime.UtcNow;
				break;
			case AdFormat.INTERSTITIAL:
				_requestingAdInterstitial = false;
				_adInterstitial = ad;
				_adInterstitialTime = System.DateTime.UtcNow;
				Debug.Log("OnAdAvailable INTERSTITIAL");
				break;
		}
	}

	void OnAdNotAvailable(AdFormat adFormat) {
		switch(adFormat)
		{
			case AdFormat.REWARDED_VIDEO:
				_requestingAdRewardVideo = false;
				_adRewardVideo = null;
				break;
			case AdFormat.INTERSTITIAL:
				_requestingAdInterstitial = false;
				_adInterstitial = null;
				Debug.Log("OnAdNotAvailable INTERSTITIAL");
				break;
		}
	}

	/// <summary>
	/// The error does not name an ad format, so both requesting flags are cleared.
	/// </summary>
	void OnRequestFail(RequestError error) {
		Debug.Log("ADVERT OnRequestError: " + error.Description);
		_requestingAdRewardVideo = false;
		_requestingAdInterstitial = false;
	}

	public void OnCurrencyResponse (VirtualCurrencyResponse response){
	}
	
	public void OnCurrencyErrorResponse (VirtualCurrencyErrorResponse vcsError){
	}

	void OnAdStarted(Ad ad) {
		Debug.Log("OnAdStarted " + ad);
		switch(ad.AdFormat) {
			case AdFormat.REWARDED_VIDEO:
				// The started ad is single-use, so the slot is emptied and a later Request can
				// fetch a new one.
				_adRewardVideo = null;
				break;
			case AdFormat.INTERSTITIAL:
				Debug.Log("OnAdStarted INTERSTITIAL");
				_adInterstitial = null;
				break;
		}
	}

	void OnAdFinished(AdResult result) {
		Debug.Log("OnAdFinished " + result);
		switch(result.AdFormat) {
			case AdFormat.INTERSTITIAL:
				Debug.Log("OnAdFinished INTERSTITIAL");
				_showingInterstitial = false;
				if(AbstractSingleton<SaveLoadManager>.Instance.GetDisableMusicInLevel() == false)
				{
					AbstractSingleton<SoundProxy>.Instance.UnmuteMusic();
				}
				// The first interstitial that completes with status OK sets a flag and offers a
				// popup. Button 1 opens the hint purchasing popup.
				if(result.Status == AdStatus.OK && AbstractSingleton<SaveLoadManager>.Instance.GetDidEverShowAd() == false)
				{
					AbstractSingleton<SaveLoadManager>.Instance.SetDidEverShowAd();
					SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo(ScriptLocalization.Get("_ADPOP_FIRST_T"), ScriptLocalization.Get("_ADPOP_FIRST_B"), new string[]{ ScriptLocalization.Get("_POPB_CLOSE"), ScriptLocalization.Get("_ADPOP_FIRST_Y") }, (button) => {
						Debug.Log("button: " + button);
						if(button == 1)
						{
							SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("HintsPurchasingPopup", new SObject()), new PopupSettings(PopupAnim.VerticalMoveFade));
						}
					}));
				}
				break;
			case AdFormat.REWARDED_VIDEO:
				if(result.Status == AdStatus.Error)
				{
					if(_hintCallback != null)
					{
						SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo(ScriptLocalization.Get("_POPT_VIDLOADERROR"), ScriptLocalization.Get("_POPM_VIDLOADERROR"), new string[]{ ScriptLocalization.Get("_POPB_OKAY") }, null));
						_hintCallback(false);
						_hintCallback = null;
					}
					_showingRewardVideo = false;
				}
				// Only a message containing FINISHED counts as a watched video: it credits one
				// unit, tagged with the origin stored by ShowRewardVideo, and reports true. Any
				// other message shows the video-closed popup and reports false.
				if(result.Message.Contains("FINISHED"))
				{
					AbstractSingleton<SaveLoadManager>.Instance.SetAdWatchTimer();
					int value = 1;
					AbstractSingleton<SaveLoadManager>.Instance.CreditsAdWatched(value, _cameFromVia, _cameFromPuzzle);
					if(_hintCallback != null)
					{
						_hintCallback(true);
						_hintCallback = null;
					}
				}
				else
				{
					SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo(ScriptLocalization.Get("_POPT_VIDCLOSED"), ScriptLocalization.Get("_POPM_VIDCLOSED"), new string[]{ ScriptLocalization.Get("_POPB_OKAY") }, null));
					if(_hintCallback != null)
					{
						_hintCallback(false);
						_hintCallback = null;
					}
				}
				_showingRewardVideo = false;
				if(AbstractSingleton<SaveLoadManager>.Instance.GetDisableMusicInLevel() == false)
				{
					AbstractSingleton<SoundProxy>.Instance.UnmuteMusic();
				}
				Debug.Log("ADVERT rewarded video closed with result: " + result.Status + " and message: " + result.Message);
				break;
		}
	}

	public bool HasRewardVideo()
	{
		// While a video is playing the ad counts as unavailable, even though the slot may hold a
		// newer ad.
		if(_showingRewardVideo == true)
		{
			return false;
		}
		return _adRewardVideo != null;
	}

	public bool HasInterstitial()
	{
		if(_showingInterstitial == true)
		{
			return false;
		}
		return _adInterstitial != null;
	}

	public bool ShouldShowRewardVideoToThisUser()
	{
		// When this A/B flag is off, the user filters apply: two or more credits, more than one
		// story hint used, any special tier 1 to 3 unlocked, any hint purchase, or the first-buy
		// marker each block the video. When the flag is on, only the hints-ad A/B flag and the
		// playback state are checked.
		if(!AbstractSingleton<SaveLoadManager>.Instance.ABData().GetHinstAdWhenPurchased())
		{
			if(AbstractSingleton<SaveLoadManager>.Instance.GetCredits() > 1 || AbstractSingleton<SaveLoadManager>.Instance.GetStoryHintsUsed() > 1)
			{
				return false;
			}
			if(AbstractSingleton<SaveLoadManager>.Instance.SpecialTierUnlocked(1))
			{
				return false;
			}
			if(AbstractSingleton<SaveLoadManager>.Instance.SpecialTierUnlocked(2))
			{
				return false;
			}
			if(AbstractSingleton<SaveLoadManager>.Instance.SpecialTierUnlocked(3))
			{
				return false;
			}
			if(AbstractSingleton<SaveLoadManager>.Instance.HasPurchasedHints() > 0)
			{
				return false;
			}
			if(AbstractSingleton<SaveLoadManager>.Instance.AnaGetHintFirstBuy() == true)
			{
				return false;
			}
		}
		if(!AbstractSingleton<SaveLoadManager>.Instance.ABData().GetHintsAd())
		{
			Debug.Log("Reward show: NO, AB");
			return false;
		}
		if(_showingRewardVideo || _showingInterstitial)
		{
			return false;
		}
		Debug.Log("Reward show: YES");
		return true;
	}

	public bool ActuallyHasRewardVideoToShow()
	{
		if(ShouldShowRewardVideoToThisUser() == false)
		{
			return false;
		}
		if(_showingRewardVideo || _showingInterstitial)
		{
			return false;
		}
		System.TimeSpan elapsedSpan = (System.DateTime.UtcNow - _adRewardVideoTime);
		Debug.Log("Ad show time " + elapsedSpan.TotalSeconds);
		// 4.5 minutes
		if(elapsedSpan.TotalSeconds > (60*4.5f))
		{
			_adRewardVideo = null;
		}
		if(_adRewardVideo == null)
		{
			return false;
		}
		return true;
	}

	public bool ShowRewardVideo(System.Action<bool> callback, LevelInfo cameFromPuzzle, HintArrivalType cameFromVia)
	{
		if(!ActuallyHasRewardVideoToShow())
		{
			if(callback != null)
			{
				callback(false);
			}
			return false;
		}
		_cameFromPuzzle = cameFromPuzzle;
		_cameFromVia = cameFromVia;
		_showingRewardVideo = true;
		// A callback still waiting from an earlier video is answered with false before it is
		// replaced, so it is never left hanging.
		if(_hintCallback != null)
		{
			_hintCallback(false);
		}
		_hintCallback = callback;
		AbstractSingleton<SoundProxy>.Instance.MuteMusic();
		// The origin fields and callback are stored before Start because OnAdFinished reads them.
		// Music stays muted until OnAdFinished.
		_adRewardVideo.Start();
		_adRewardVideo = null;
		return true;
	}

	public bool ShowInterstitial()
	{
		Debug.Log("ShowInterstitial " + DoesGetInterstitials());
		if(!DoesGetInterstitials())
		{
			return false;
		}
		if(_showingInterstitial || _showingRewardVideo)
		{
			return false;
		}
		System.TimeSpan elapsedSpan = (System.DateTime.UtcNow - _adInterstitialTime);
		Debug.Log((_adInterstitial != null) + " Time downloaded " + elapsedSpan.TotalSeconds);
		// 4.5 minutes
		if(elapsedSpan.TotalSeconds > (60*4.5f))
		{
			_adInterstitial = null;
		}
		if(_adInterstitial == null)
		{
			return false;
		}
		_showingInterstitial = true;
		AbstractSingleton<SoundProxy>.Instance.MuteMusic();
		Debug.Log("SHOWING");
		_adInterstitial.Start();
		_adInterstitial = null;
		return true;
	}

	public void RequestRewardVideo()
	{
		if(!AbstractSingleton<SaveLoadManager>.Instance.ABData().GetHintsAd())
		{
			return;
		}
		System.TimeSpan elapsedSpan = (System.DateTime.UtcNow - _adRewardVideoTime);
		// 4.5 minutes
		if(elapsedSpan.TotalSeconds > (60*4.5f))
		{
			_adRewardVideo = null;
		}
		// No new request is made while one is pending, a video is playing, or a fresh ad is
		// already cached. This gate checks only the hints-ad A/B flag, not
		// ShouldShowRewardVideoToThisUser.
		if(_showingRewardVideo == true || _requestingAdRewardVideo == true || _adRewardVideo != null)
		{
			return;
		}
		_requestingAdRewardVideo = true;
		Debug.Log("RequestRewardVideo");
		// The video is tied to the "hints" currency, and the SDK's own reward notice is turned
		// off.
		var vcsl = VirtualCurrencyRequester.Create().ForCurrencyId("hints").NotifyUserOnReward(false);
		RewardedVideoRequester.Create().WithVirtualCurrencyRequester(vcsl).Request();
	}

	public void RequestInterstitial()
	{
		Debug.Log("RequestInterstitial " + DoesGetInterstitials());
		if(!DoesGetInterstitials())
		{
			return;
		}
		System.TimeSpan elapsedSpan = (System.DateTime.UtcNow - _adInterstitialTime);
		// 4.5 minutes
		if(elapsedSpan.TotalSeconds > (60*4.5f))
		{
			_adInterstitial = null;
		}
		// The stale check runs before this test, so an expired ad does not block a new request.
		if(_showingInterstitial || _requestingAdInterstitial || _adInterstitial != null)
		{
			return;
		}
		_requestingAdInterstitial = true;
		Debug.Log("RequestInterstitial");
		InterstitialRequester.Create().Request();
	}

	public bool DoesGetInterstitials()
	{
		if(!MainConfig.ADS_ENABLED)
		{
			return false;
		}
		if(!AbstractSingleton<SaveLoadManager>.Instance.GetStoryPageComplete(1))
		{
			return false;
		}
		// Reaching this check requires ads to be enabled and story page 1 to be complete. The
		// check then permanently disables ads, through SaveLoadManager, for users with two or more
		// credits or more than one story hint used.
		if(AbstractSingleton<SaveLoadManager>.Instance.GetCredits() > 1 || AbstractSingleton<SaveLoadManager>.Instance.GetStoryHintsUsed() > 1)
		{
			AbstractSingleton<SaveLoadManager>.Instance.DisableAdsNow();
			return false;
		}
		if(AbstractSingleton<SaveLoadManager>.Instance.SpecialTierUnlocked(1))
		{
			return false;
		}
		if(AbstractSingleton<SaveLoadManager>.Instance.SpecialTierUnlocked(2))
		{
			return false;
		}
		if(AbstractSingleton<SaveLoadManager>.Instance.SpecialTierUnlocked(3))
		{
			return false;
		}
		if(AbstractSingleton<SaveLoadManager>.Instance.HasPurchasedHints() > 0)
		{
			return false;
		}
		if(AbstractSingleton<SaveLoadManager>.Instance.AnaGetHintFirstBuy() == true)
		{
			return false;
		}
		if(AbstractSingleton<SaveLoadManager>.Instance.GetDisabledAds() == true)
		{
			return false;
		}
		if(!AbstractSingleton<SaveLoadManager>.Instance.ABData().GetOtherAd())
		{
			return false;
		}
		AbstractLevelList storyList = AbstractSingleton<SaveLoadManager>.Instance.GetLevelList(new LevelListID(LevelType.Story));
		return true;
	}

	public void DidMakePurchase()
	{
		// The end-of-ads message appears at most once, and only for users who have seen at least
		// one completed interstitial.
		if(AbstractSingleton<SaveLoadManager>.Instance.GetDidEverShowAd() == true && AbstractSingleton<SaveLoadManager>.Instance.GetDidShowAdEnd() == false)
		{
			AbstractSingleton<SaveLoadManager>.Instance.SetDidShowAdEnd();
			SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo(ScriptLocalization.Get("_ADPOP_END_T"), ScriptLocalization.Get("_ADPOP_END_B"), new string[]{ ScriptLocalization.Get("_POPB_OKAY") }, null));
		}
	}
}
