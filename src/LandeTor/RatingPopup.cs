/*
 * Shows a star rating popup: the player picks a star count, then Done reports it through the
 * callback from the overlay data, while Cancel just closes. Begin dims and blocks Done and wires
 * every button. HandleStarClick enables Done and highlights stars, and Dismiss removes each
 * handler that InitButtons added.
 */
using System;
using I2.Loc;
using UnityEngine;

namespace LandeTor
{
    public class RatingPopup : AbstractPopup
    {
        [SerializeField]
        private TMPro.TextMeshProUGUI _doneText;
        
        [SerializeField]
        private KamiPopupGenericButton _cancelButton;
        
        [SerializeField]
        private KamiPopupGenericButton _doneButton;
        
        [SerializeField]
        private RateStarButton[] _starButtons;
        
        private Action<int> _callback;
        /// <summary>
        /// Stars picked, from 1 up to the number of star buttons; it stays 0 until a star is
        /// clicked.
        /// </summary>
        private int _numStars;

        public override void Begin(OverlayInfo info, PopupAnim anim = PopupAnim.Fade)
        {
            // This popup goes at center screen. (0, 0, 0)
            GetComponent<RectTransform>().localPosition = Vector3.zero;
            
            // The data must hold a "callback", because info and info.Data are used without null
            // checks.
            _callback = info.Data.Get<Action<int>>("callback");

            // Done stays at half alpha and blocked until the first star click enables it.
            _doneText.color = new Color(1f, 1f, 1f, 0.5f);
            _doneButton.ToggleInputsBlocked(true);

            InitButtons();
            base.Begin(info, anim);
        }
        
        private void InitButtons()
        {
            // All buttons get the overlay camera. Star i gets index i, so a star click passes its
            // position counted from 0.
            Camera cam = SingletonPrefab<OverlayManager>.Instance.OverlayCamera;
            
            _cancelButton.Init(0, cam);
            _doneButton.Init(1, cam);
            
            _cancelButton.OnClick += HandleButtonClick;
            _doneButton.OnClick += HandleButtonClick;
            

            for (int i = 0; i < _starButtons.Length; ++i)
            {
                _starButtons[i].Init(i, cam);
                _starButtons[i].OnClick += HandleStarClick;
            }
        }
        
        public override void Dismiss(PopupAnim anim = PopupAnim.Fade)
        {
            _cancelButton.OnClick -= HandleButtonClick;
            _doneButton.OnClick -= HandleButtonClick;
            
            for (int i = 0; i < _starButtons.Length; ++i)
            {
                _starButtons[i].OnClick -= HandleStarClick;
            }
            
            base.Dismiss(anim);
        }

        private void HandleButtonClick(int index)
        {
            if (index == 1)
            {
                // With no stars picked, Done returns without calling back or dismissing.
                if (_numStars == 0) return;
                
                if (null != _callback)
                {
                    _callback(_numStars);
                }
            }
            else
            {
                AbstractSingleton<SoundProxy>.Instance.PlaySFX(Sounds.BUTTONS_B[1], SoundProxy.BUTTON_VOLUME, 0f);
            }
            
            SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay();
        }

        private void HandleStarClick(int index)
        {
            _doneText.color = new Color(1f, 1f, 1f, 1f);
            _doneButton.ToggleInputsBlocked(false);

            // Example: clicking the third star (index 2) gives 3 stars, highlights stars 0 to 2
            // and plays BUTTONS_B[6]. Indices 0 to 3 play entries 4 to 7, while index 4 plays
            // BUTTONS_B[3].
            _numStars = index + 1;
            
            for (int i = 0; i < _starButtons.Length; ++i)
            {
                _starButtons[i].SetColorSelected(i <= index);
            }
            
            AbstractSingleton<SoundProxy>.Instance.PlaySFX(Sounds.BUTTONS_B[index == 4 ?  3 : index + 4 ], SoundProxy.BUTTON_VOLUME, 0f);
        }
    }
}
