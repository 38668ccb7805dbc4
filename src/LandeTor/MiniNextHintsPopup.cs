using I2.Loc;
using TMPro;
using UnityEngine;

namespace LandeTor
{
    /// <summary>
    /// Small prompt shown after a hinted move: take the next hint ("hint" in the data) straight
    /// away. Without credits it opens the purchasing popup, which brings this prompt back, with the
    /// same "body", when closed. The close button or Escape only dismisses it.
    /// </summary>
    public class MiniNextHintsPopup : AbstractPopup
    {
        [SerializeField]
        private TextMeshProUGUI _messageText;

        [SerializeField]
        private KamiPopupGenericButton _nextButton;

        [SerializeField]
        private KamiPopupGenericButton _closeButton;

        private int _hint;
        private string _body = string.Empty;
        private bool _answered;

        public override void Begin(OverlayInfo info, PopupAnim anim = PopupAnim.Fade)
        {
            if (info != null && info.Data != null)
            {
                if (info.Data.HasKeyInt("hint"))
                {
                    _hint = info.Data.GetInt("hint");
                }
                if (info.Data.HasKeyString("body"))
                {
                    _body = info.Data.GetString("body");
                }
            }

            _messageText.text = ScriptLocalization.Get("_HINT_MININEXT");

            // HandleButtonClick depends on these indices: 0 takes the hint, 1 closes.
            _nextButton.Init(ScriptLocalization.Get("_HINT_MININEXT_B"), 0);
            _closeButton.Init(ScriptLocalization.Get("_POPB_CLOSE"), 1);
            _nextButton.OnClick += HandleButtonClick;
            _closeButton.OnClick += HandleButtonClick;

            base.Begin(info, anim);
        }

        private void Update()
        {
            if (!_answered && Input.GetKeyDown(KeyCode.Escape))
            {
                HandleButtonClick(1);
            }
        }

        private void HandleButtonClick(int index)
        {
            if (_answered)
            {
                return;
            }
            _answered = true;

            HintManager hintManager = FindObjectOfType<HintManager>();
            if (index == 0 && hintManager != null)
            {
                AbstractSingleton<SoundProxy>.Instance.PlaySFX("rewardDING");
                // The hint manager dismisses this prompt once the hint shows; with no credits it
                // answers 0 and the purchasing popup takes over.
                hintManager.HintSelected(_hint, HintArrivalType.Mini, (int result) =>
                {
                    if (result == 0)
                    {
                        hintManager.PurchasingPopup(ScriptLocalization.Get("_HINT_RANOUT"), _body, null, HintArrivalType.Mini, _hint);
                    }
                });
                return;
            }

            AbstractSingleton<SoundProxy>.Instance.PlaySFX(Sounds.BUTTONS_B[1], SoundProxy.BUTTON_VOLUME);
            SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay();
        }

        public override void Dismiss(PopupAnim anim = PopupAnim.Fade)
        {
            _nextButton.OnClick -= HandleButtonClick;
            _closeButton.OnClick -= HandleButtonClick;
            base.Dismiss(anim);
        }
    }
}
