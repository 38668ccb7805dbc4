/*
 * Begin reads the optional callback, fills the texts and sends both buttons' clicks to
 * HandleButtonClick, where index 0 starts a store purchase and anything else dismisses. While a
 * purchase runs, _waitingForStore and blocked buttons hold the popup still until the Purchaser
 * reports to PurchaseComplete. Only a success runs the callback and dismisses. Dismiss removes the
 * click handlers that Begin adds, so the two must be called in pairs.
 */
using System;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace LandeTor
{
    /// <summary>
    /// Offers the full game for sale. Buying goes through the store; only the store's answer
    /// unlocks the game, and then the caller's "callback" runs and the popup closes. A failed
    /// purchase shows the error and keeps the popup open.
    /// </summary>
    public class UnlockFullGamePopup : AbstractPopup
    {
        [SerializeField] private TextMeshProUGUI _titleText;
        [SerializeField] private TextMeshProUGUI _bodyText;
        [SerializeField] private TextMeshProUGUI _messageText;
        [SerializeField] private KamiPopupGenericButton _buyButton;
        [SerializeField] private KamiPopupGenericButton _backButton;

        private Action _callback;
        private bool _waitingForStore;

        public override void Begin(OverlayInfo info, PopupAnim anim = PopupAnim.Fade)
        {
            if (info != null && info.Data != null)
            {
                _callback = info.Data.GetAction("callback");
            }

            _titleText.text = ScriptLocalization.Get("_UNLOCK_T");
            _bodyText.text = ScriptLocalization.Get("_UNLOCK_B");
            // The message line is hidden at the start and is shown only by a failed
            // PurchaseComplete.
            _messageText.gameObject.SetActive(false);

            // HandleButtonClick depends on these indices: 0 buys, 1 goes back.
            _buyButton.Init(ScriptLocalization.Get("_UNLOCK_BUY") + " " + IAPConfig.UNLOCK_FULL_GAME.Price, 0);
            _backButton.Init(ScriptLocalization.Get("_POPB_CANCEL"), 1);
            _buyButton.OnClick += HandleButtonClick;
            _backButton.OnClick += HandleButtonClick;

            // Places the popup at its parent's origin before the show animation runs.
            transform.localPosition = Vector3.zero;

            base.Begin(info, anim);
        }

        private void Update()
        {
            // Escape takes the same path as the back button, so the store guard ignores it while a
            // purchase is pending.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                HandleButtonClick(1);
            }
        }

        private void HandleButtonClick(int index)
        {
            // Nothing is taken while the store is answering.
            if (_waitingForStore)
            {
                return;
            }

            if (index == 0)
            {
                Purchaser purchaser = FindObjectOfType<Purchaser>();
                // With no Purchaser in the scene, the click counts as a failed purchase: the error
                // shows and the popup stays open.
                if (purchaser == null)
                {
                    PurchaseComplete(false);
                    return;
                }

                // The flag and blocks are set before the purchaser is called. If the purchaser
                // answers inside that call, PurchaseComplete can then clear them rather than
                // having them set again afterwards and left stuck.
                _waitingForStore = true;
                // Hides the error from an earlier failed attempt.
                _messageText.gameObject.SetActive(false);
                _buyButton.ToggleInputsBlocked(true);
                _backButton.ToggleInputsBlocked(true);
                purchaser.HandleDemoUnlockButtonPressed(PurchaseComplete);
                return;
            }

            AbstractSingleton<SoundProxy>.Instance.PlaySFX(Sounds.BUTTONS_B[1], SoundProxy.BUTTON_VOLUME);
            SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay();
        }

        private void PurchaseComplete(bool success)
        {
            _waitingForStore = false;
            _buyButton.ToggleInputsBlocked(false);
            _backButton.ToggleInputsBlocked(false);

            if (!success)
            {
                _messageText.gameObject.SetActive(true);
                _messageText.text = ScriptLocalization.Get("_HINT_PURCHASEERROR");
                return;
            }

            if (_callback != null)
            {
                _callback();
                // Cleared so the callback runs at most once even if PurchaseComplete is reported
                // again.
                _callback = null;
            }

            SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay();
        }

        public override void Dismiss(PopupAnim anim = PopupAnim.Fade)
        {
            // Begin adds these handlers on every call, so removing them here keeps a reused popup
            // from handling each click twice.
            _buyButton.OnClick -= HandleButtonClick;
            _backButton.OnClick -= HandleButtonClick;
            base.Dismiss(anim);
        }
    }
}
