/*
 * Lets the player gain hint credits either by watching a reward video or by buying one of the
 * fixed in-app packs, then returns to whichever hint popup opened it. Begin reads the launch data
 * (arrival route, callback, message, level) and the online offer texts, sizes the tier list, and
 * labels the buttons. Update polls the seconds until the next ad every frame to drive the ad
 * countdown, and it handles Escape. A tier press opens a loading overlay that blocks input until
 * PurchaseComplete runs. PurchaseComplete refreshes the credits and, on success, reuses the
 * back-button path to queue the previous popup and dismiss this one.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LandeTor {
    public class HintsPurchasingPopup : AbstractPopup {

		/// <summary>
		/// Each button's index from InitButtons picks the action in ButtonPressed: 0 is the reward
		/// video and 1 to 4 are the in-app packs. SetTierCount shows or hides each button's parent
		/// object.
		/// </summary>
		[SerializeField] private KamiPopupGenericButton[] _tierButtons; 

        [SerializeField] private Image _watchAdIcon;
        [SerializeField] private TextMeshProUGUI _countdownTimerText;
        [SerializeField] private TextMeshProUGUI _tier2PriceText;
        [SerializeField] private TextMeshProUGUI _tier3PriceText;
        [SerializeField] private TextMeshProUGUI _tier4PriceText;
        [SerializeField] private TextMeshProUGUI _tier5PriceText;
        [SerializeField] private TextMeshProUGUI _tier6PriceText;

        [SerializeField] private RectTransform _contentTransform;

        [SerializeField] private KamiPopupGenericButton _backButton;                    //The back button

        [SerializeField] private TextMeshProUGUI _creditsText;                          //The credits text
        [SerializeField] private TextMeshProUGUI _messageText;                          //The purchse failed message text

        [SerializeField] private CanvasGroup _loadingOverlay;                           //The loading overlay to avoid button pressing

        /// <summary>
        /// Offer objects: the regular ones are hidden while an online hints offer is active. The
        /// enabled objects and their texts are paired by index 0 to 3.
        /// </summary>
        [SerializeField] private GameObject[] _offerRegularObjects;
        [SerializeField] private GameObject[] _offerEnabledObjects;
        [SerializeField] private TextMeshProUGUI[] _offerEnabledTexts;

        private HintManager _hintManager;
        /// <summary>
        /// Launch data kept only to be passed back to the popup that HandleBackButtonPressed
        /// reopens.
        /// </summary>
        private string _quickHintsText;
        private int _fromHint;
        private System.Action<int> _quickHintsCallback;

        /// <summary>
        /// Set while the loading overlay is up. Back, Escape and tier presses are ignored until
        /// CloseLoadingOverlay clears it.
        /// </summary>
        private bool _inputsBlocked = false;

        private int _timeTillAd = 0;
        /// <summary>
        /// Last countdown value written to the text. Starting at -100 means the first positive time
        /// always redraws.
        /// </summary>
        private int _displayedTimeTillAd = -100;
        /// <summary>
        /// Tracks what the ad text shows, so SetAdTime only touches the text and icon when the
        /// state or the shown second changes, not on every frame.
        /// </summary>
        private AdTextState _adTextState = AdTextState.None;

        private enum AdTextState
        {
            None,
            Counting,
            Ready,
            Error
        }

        private LevelInfo _cameFromPuzzle = null;
        /// <summary>
        /// Route the popup was opened by. It decides which popup HandleBackButtonPressed queues on
        /// the way out.
        /// </summary>
        private HintArrivalType _cameFromVia = HintArrivalType.Full;
        /// <summary>
        /// When true, leaving queues no return popup for the Prompt, Mini and default routes.
        /// </summary>
        private bool _mainMenuVersion = false;

        private Purchaser _purchaser;

        public override void Begin(OverlayInfo info, PopupAnim anim = PopupAnim.Fade)
        {
            _purchaser = FindObjectOfType<Purchaser>();

            bool useOffer = SingletonPrefab<OnlineManager>.Instance.HasHintsOffer();

            // With an offer active, every regular object is hidden and every offer object starts
            // hidden. Each offer object is then shown only if its text is non-empty, so the offer
            // arrays need at least four entries.
            foreach (GameObject hideObj in _offerRegularObjects)
            {
                hideObj.SetActive(!useOffer);
            }

            foreach (GameObject otherObj in _offerEnabledObjects)
            {
                otherObj.SetActive(false);
            }

            if (useOffer)
            {
                string ta = SingletonPrefab<OnlineManager>.Instance.HintOfferTA;

                if (ta != null && ta.Length > 0)
                {
                    _offerEnabledTexts[0].text = ta;
                    _offerEnabledObjects[0].SetActive(true);
                }

                string tb = SingletonPrefab<OnlineManager>.Instance.HintOfferTB;

                if (tb != null && tb.Length > 0)
                {
                    _offerEnabledTexts[1].text = tb;
                    _offerEnabledObjects[1].SetActive(true);
                }

                string tc = SingletonPrefab<OnlineManager>.Instance.HintOfferTC;

                if (tc != null && tc.Length > 0)
                {
                    _offerEnabledTexts[2].text = tc;
                    _offerEnabledObjects[2].SetActive(true);
                }

                string td = SingletonPrefab<OnlineManager>.Instance.HintOfferTD;

                if (td != null && td.Length > 0)
                {
                    _offerEnabledTexts[3].text = td;
                    _offerEnabledObjects[3].SetActive(true);
                }
            }

            // Reset to Full before reading, so launch data without a via key always uses the
            // default return route.
            _cameFromVia = HintArrivalType.Full;
            if (info.Data.HasKeyBool ("MainMenuVersion"))
            {
                _mainMenuVersion = info.Data.GetBool("MainMenuVersion");
            }

            if (info.Data.HasKeyString ("body"))
            {
                _quickHintsText = info.Data.GetString ("body");
            }
            if (info.Data.HasKey<System.Action<int>> ("callback"))
            {
                _quickHintsCallback = info.Data.Get <System.Action<int>> ("callback");
            }
            if (info.Data.HasKeyInt ("hint"))
            {
                _fromHint = info.Data.GetInt("hint");
            }
            if (info.Data.HasKeyString ("message"))
            {
                _messageText.text = info.Data.GetString("message");
            }

            // Overrides any message passed in: a player who has seen an ad and receives
            // interstitials gets the ad-hint tip instead.
            if (AbstractSingleton<SaveLoadManager>.Instance.GetDidEverShowAd() && AbstractSingleton<AdvertManager>.Instance.DoesGetInterstitials())
            {
                _messageText.text = I2.Loc.ScriptLocalization.Get ("_ADHINT_TIP");
            }

            if (info.Data.HasKey<LevelInfo> ("level"))
            {
                _cameFromPuzzle = info.Data.Get<LevelInfo>("level");
            }

            if(info.Data.HasKey<HintArrivalType> ("via"))
            {
                _cameFromVia = info.Data.Get<HintArrivalType>("via");
            }

            RectTransform rt = GetComponent<RectTransform> ();
            RectTransform rtp = transform.parent.GetComponent<RectTransform> ();

            // Centres the popup and makes it the same size as its parent.
            rt.localPosition = Vector3.zero;
            rt.sizeDelta = rtp.sizeDelta;

            // Must be found before SetCreditsText, which reads credits from it.
            _hintManager = FindObjectOfType<HintManager>();

            SetTierCount(AbstractSingleton<SaveLoadManager>.Instance.ABData().GetHintsTierCount());
            SetCreditsText();
            InitButtons();
            base.Begin(info, anim);
        }

        private void SetTierCount(int count)
        {
            bool hintsOffer = false;

            // Example: a stored count of 7 becomes 5. Buttons 0 to 4 are shown and then button 0
            // is hidden, so extraRows is 3 and the content height is 540 + 151 * 3 = 993. A count
            // of 4 gives 842.
            count = Mathf.Clamp(count, 4, 5);

            for (int i = 0; i < _tierButtons.Length; i ++)
            {
                _tierButtons[i].transform.parent.gameObject.SetActive(i < count);
            }

            if (!hintsOffer)
            {
                _tierButtons[0].transform.parent.gameObject.SetActive(false);
            }

            int extraRows = (hintsOffer ? count - 1 : count - 2);

            float newHeight = 540f + (151f * extraRows);
            _contentTransform.sizeDelta = new Vector2(_contentTransform.sizeDelta.x, newHeight);
        }

        public void Update()
        {
            // Polled every frame; SetAdTime skips redrawing when nothing has changed.
            _timeTillAd = AbstractSingleton<SaveLoadManager>.Instance.SecondsUtilAd();
            SetAdTime(_timeTillAd);

            // Escape calls Dismiss unless a purchase or video is in progress.
            if (Input.GetKeyDown(KeyCode.Escape) && !_inputsBlocked)
            {
                Dismiss();
            }
        }

        private void SetAdTime(int time)
        {
            // At zero or less the ad is due. With a reward video loaded, the countdown is hidden
            // and the icon gets the ready tint; otherwise the downloading text is shown with the
            // waiting tint.
            if (time <= 0)
            {
                if (AbstractSingleton<AdvertManager>.Instance.HasRewardVideo())
                {
                    if (_adTextState != AdTextState.Ready)
                    {
                        _adTextState = AdTextState.Ready;
                        _countdownTimerText.enabled = false;
                        _watchAdIcon.color = HexToColor.ToColor("405B5AFF");
                    }
                }
                else
                {
                    if (_adTextState !=  AdTextState.Error)
                    {
                        _adTextState = AdTextState.Error;
                        _countdownTimerText.enabled = true;
                        _countdownTimerText.text = I2.Loc.ScriptLocalization.Get ("_DOWNLOADING");
                        _watchAdIcon.color = HexToColor.ToColor("6A8E8CFF");
                    }
                }
            }
            else
            {
                // Redraws when entering the counting state or when the second changes. For
                // example, 90 followed by 90 again draws only once.
                if (_adTextState != AdTextState.Counting ||time != _displayedTimeTillAd)
                {
                    _adTextState = AdTextState.Counting;
                    _displayedTimeTillAd = time;

                    string formattedTime = StringUtils.FormatTime(time, true, false, false);
                    _countdownTimerText.enabled = true;
                    _countdownTimerText.text = formattedTime;
                    _watchAdIcon.color = HexToColor.ToColor("6A8E8CFF");
                }
            }

            _displayedTimeTillAd = time;
        }

        public override void Dismiss(PopupAnim anim = PopupAnim.Fade)
        {
            base.Dismiss(anim);
        }

        /// <summary>
        /// PurchaseComplete passes index 1 after a success. Only the Settings route uses it, to
        /// queue the end confirmation with the stored callback.
        /// </summary>
        private void HandleBackButtonPressed(int index)
        {
            if (_inputsBlocked)
            {
                return;
            }

            // Prompt reopens the quick-hints popup with its body and callback, and Mini reopens
            // the mini popup with its body and hint number. Any route other than Settings reopens
            // the hints popup. All of these are skipped in the main-menu version.
            if (_cameFromVia == HintArrivalType.Prompt)
            {
                SObject quickHintObj = new SObject();
                quickHintObj.AddString("body", _quickHintsText);
                quickHintObj.Add<System.Action<int>>("callback", _quickHintsCallback);
                if(!_mainMenuVersion)
                    SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("QuickHintsPopup", quickHintObj), new PopupSettings(PopupAnim.VerticalMoveFade, false));
            }
            else if (_cameFromVia == HintArrivalType.Mini)
            {
                SObject quickHintObj = new SObject();
                quickHintObj.AddString("body", _quickHintsText);
                quickHintObj.AddInt("hint", _fromHint);

                if(!_mainMenuVersion)
                    SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("MiniNextHintsPopup", quickHintObj), new PopupSettings(PopupAnim.Delay, false, true));
            }
            else if (_cameFromVia == HintArrivalType.Settings)
            {
                if (index == 1)
                {
                    SingletonPrefab <OverlayManager>.Instance.QueueOverlay(
                        new OverlayInfo(I2.Loc.ScriptLocalization.Get ("_ADPOP_END_T"), I2.Loc.ScriptLocalization.Get ("_ADPOP_END_B"), new string[] {I2.Loc.ScriptLocalization.Get ("_POPB_OKAY")}, _quickHintsCallback)
                    );
                }
            }
            else
            {
                SObject quickHintObj = new SObject();
                quickHintObj.AddString("body", _quickHintsText);
                quickHintObj.Add<System.Action<int>>("callback", _quickHintsCallback);
                if(!_mainMenuVersion)
                    SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("HintsPopup", quickHintObj), new PopupSettings(PopupAnim.VerticalMoveFade));
            }

            // Whichever route was taken, this popup is dismissed and the button sound plays.
            SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay();
            AbstractSingleton<SoundProxy>.Instance.PlaySFX(Sounds.BUTTONS_B[1], SoundProxy.BUTTON_VOLUME);
        }

        private void ButtonPressed(int index)
        {
            if (_inputsBlocked)
            {
                return;
            }

            // Blocks further input before starting a video or purchase. Paths that start neither
            // close the overlay here, while the others wait for PurchaseComplete.
            OpenLoadingOverlay();

            _messageText.gameObject.SetActive(false);

            if (index == 0)
            {
                // The video is offered only when the countdown has run out and a reward video is
                // loaded; otherwise the press is undone without effect.
                if (AbstractSingleton<SaveLoadManager>.Instance.SecondsUtilAd() <= 0 && AbstractSingleton<AdvertManager>.Instance.HasRewardVideo())
                {
                    AbstractSingleton<AdvertManager>.Instance.ShowRewardVideo((bool success) =>
                    {
                        PurchaseComplete(success);
                    }, _cameFromPuzzle, _cameFromVia);
                }
                else
                {
                    CloseLoadingOverlay();
                    return;
                }
            }
            else if (index == 1)
            {
                // Each pack index maps to one IAPConfig product, matching the labels set in
                // InitButtons.
                _purchaser.HandleCreditsButtonPressed(IAPConfig.THREE_HINTS, PurchaseComplete, _cameFromPuzzle, _cameFromVia);
            }

            else if (index == 2)
            {
                _purchaser.HandleCreditsButtonPressed(IAPConfig.TEN_HINTS, PurchaseComplete, _cameFromPuzzle, _cameFromVia);
            }

            else if (index == 3)
            {
                _purchaser.HandleCreditsButtonPressed(IAPConfig.THIRTY_HINTS, PurchaseComplete, _cameFromPuzzle, _cameFromVia);
            }

            else if (index == 4)
            {
                _purchaser.HandleCreditsButtonPressed(IAPConfig.SEVENTY_FIVE_HINTS, PurchaseComplete, _cameFromPuzzle, _cameFromVia);
            }
            else
            {
                CloseLoadingOverlay();
            }

            // Refreshes the shown credits right after starting the request; PurchaseComplete
            // refreshes them again when it runs.
            SetCreditsText();
        }

        private void InitButtons()
        {
            _timeTillAd = AbstractSingleton<SaveLoadManager>.Instance.SecondsUtilAd();
            SetAdTime(_timeTillAd);

            // Button 0 shows a fixed credit amount for the video. Buttons 1 to 4 show each pack's
            // hint count and price text.
            _tierButtons[0].Init(GetNumberHintString(IAPConfig.TIER_1_CREDITS), 0);

            _tierButtons[1].Init(GetNumberHintString(IAPConfig.THREE_HINTS.Hints), 1);
            _tier3PriceText.text = IAPConfig.THREE_HINTS.Price;

            _tierButtons[2].Init(GetNumberHintString(IAPConfig.TEN_HINTS.Hints), 2);
            _tier4PriceText.text = IAPConfig.TEN_HINTS.Price;

            _tierButtons[3].Init(GetNumberHintString(IAPConfig.THIRTY_HINTS.Hints), 3);
            _tier5PriceText.text = IAPConfig.THIRTY_HINTS.Price;

            _tierButtons[4].Init(GetNumberHintString(IAPConfig.SEVENTY_FIVE_HINTS.Hints), 4);
            _tier6PriceText.text = IAPConfig.SEVENTY_FIVE_HINTS.Price;
        }

        private string GetNumberHintString(int number)
        {
            // Counts 1 to 3 use their own localized words. Any other count, for example 10,
            // becomes 10 followed by the localized generic word.
            if (number == 1)
            {
                return I2.Loc.ScriptLocalization.Get("_HINT_COUNTONE");
            }
            else if (number == 2)
            {
                return I2.Loc.ScriptLocalization.Get("_HINT_COUNTTWO");
            }
            else if (number == 3)
            {
                return I2.Loc.ScriptLocalization.Get("_HINT_COUNTTHREE");
            }
            else
            {
                return number + " " + I2.Loc.ScriptLocalization.Get("_HINT_COUNTANY");
            }
        }

        private void PurchaseComplete(bool success)
        {
            // The overlay is closed before the back handler runs, because HandleBackButtonPressed
            // ignores presses while inputs are blocked.
            SetCreditsText();

            CloseLoadingOverlay();

            //Successful purchase
            if (success)
            {
                AbstractSingleton<SoundProxy>.Instance.PlaySFX("NeedAHint");
                HandleBackButtonPressed(1);
            }
            //Purchase Error
            else
            {
                // On failure the popup stays open and shows the localized error, which
                // ButtonPressed hides again on the next press.
                _messageText.gameObject.SetActive(true);
                _messageText.text = I2.Loc.ScriptLocalization.Get("_HINT_PURCHASEERROR");
            }

        }

        private void SetCreditsText()
        {
		    int currentCredits = _hintManager.GetCredits();
            string strCredits = currentCredits.ToString();
            // As in the other hint popup, a Credits value of -1 is shown as INFINITE instead of
            // the number.
            if (_hintManager.Credits == -1)
            {
                strCredits = "INFINITE";
            }
            _creditsText.text = I2.Loc.ScriptLocalization.Get("_HINT_DISPLAY") + " " + strCredits;
        }


        private void OpenLoadingOverlay()
        {
            _inputsBlocked = true;
            _loadingOverlay.gameObject.SetActive(true);
            // DOTween fades the overlay in over 0.3 seconds, and the back button is hidden so the
            // popup can't be left mid-request.
            _loadingOverlay.DOFade(1, 0.3f);
            _backButton.gameObject.SetActive(false);
        }

        private void CloseLoadingOverlay()
        {
            // Input is unblocked at once, while the overlay is deactivated only after its 0.3
            // second fade-out completes.
            _inputsBlocked = false;
            _loadingOverlay.DOFade(0, 0.3f).OnComplete(() =>
            {
                _loadingOverlay.gameObject.SetActive(false);
            });
            _backButton.gameObject.SetActive(true);
        }


        private void OnEnable()
        {
            // Every tier button shares ButtonPressed, and the back button has its own handler.
            // OnDisable removes the same pairs.
            for(int i = 0; i < _tierButtons.Length; i ++)
            {
			    _tierButtons[i].OnClick += new KamiRectButton.KamiButtonEvent(ButtonPressed);
            }
            _backButton.OnClick += new KamiRectButton.KamiButtonEvent(HandleBackButtonPressed);
        }

        private void OnDisable()
        {
            for(int i = 0; i < _tierButtons.Length; i ++)
            {
			    _tierButtons[i].OnClick -= new KamiRectButton.KamiButtonEvent(ButtonPressed);
            }
            _backButton.OnClick -= new KamiRectButton.KamiButtonEvent(HandleBackButtonPressed);
        }
    }
}
