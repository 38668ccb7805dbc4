using I2.Loc;
using TMPro;
using UnityEngine;

namespace LandeTor
{
    /// <summary>
    /// Small offer shown in a puzzle after several resets: watch a reward video for a hint. The
    /// watch button runs the caller's "callback", which dismisses this popup and plays the video.
    /// The close button or Escape only dismisses it.
    /// </summary>
    public class MiniAdPopup : AbstractPopup
    {
        [SerializeField]
        private TextMeshProUGUI _messageText;

        [SerializeField]
        private KamiPopupGenericButton _watchButton;

        [SerializeField]
        private KamiPopupGenericButton _closeButton;

        private System.Action _callback;
        private bool _answered;

        public override void Begin(OverlayInfo info, PopupAnim anim = PopupAnim.Fade)
        {
            if (info != null && info.Data != null)
            {
                _callback = info.Data.GetAction("callback");
            }

            _messageText.text = ScriptLocalization.Get("_ADHINT_MINI");

            // HandleButtonClick depends on these indices: 0 watches, 1 closes.
            _watchButton.Init(ScriptLocalization.Get("_ADHINT_WATCH"), 0);
            _closeButton.Init(ScriptLocalization.Get("_POPB_CLOSE"), 1);
            _watchButton.OnClick += HandleButtonClick;
            _closeButton.OnClick += HandleButtonClick;

            AbstractSingleton<SoundProxy>.Instance.PlaySFX("MiniNeedHintPopup", 0.75f);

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
            // Only the first answer counts, so a double tap cannot start two videos.
            if (_answered)
            {
                return;
            }
            _answered = true;

            if (index == 0 && _callback != null)
            {
                _callback();
                return;
            }

            AbstractSingleton<SoundProxy>.Instance.PlaySFX(Sounds.BUTTONS_B[1], SoundProxy.BUTTON_VOLUME);
            SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay();
        }

        public override void Dismiss(PopupAnim anim = PopupAnim.Fade)
        {
            _watchButton.OnClick -= HandleButtonClick;
            _closeButton.OnClick -= HandleButtonClick;
            base.Dismiss(anim);
        }
    }
}
