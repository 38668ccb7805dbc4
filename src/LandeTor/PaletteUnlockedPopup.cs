/*
 * Shows a popup for a palette, with a row of colour swatches and two buttons. Begin reads an
 * optional callback and palette from the overlay data, builds the swatches, wires both buttons to
 * one handler and centres the popup. HandleButtonClick calls back only for the palette button and
 * dismisses the overlay after either button.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace LandeTor
{
    public class PaletteUnlockedPopup : AbstractPopup
    {
        [Header("References")]
        [SerializeField]
        private KamiPopupGenericButton _paletteButton;
        [SerializeField]
        private KamiPopupGenericButton _backButton;

        [SerializeField]
        private Transform _paletteParent;
        
        /// <summary>
        /// Optional; it stays null when the data has no "callback" and is then skipped.
        /// </summary>
        private Action<int> _callback;

        public override void Begin(OverlayInfo info, PopupAnim anim = PopupAnim.Fade)
        {
            // info itself must be non-null; only its Data is null-checked.
            if (info.Data != null && info.Data.HasKey<Action<int>>("callback"))
            {
                _callback = info.Data.Get<Action<int>>("callback");
            }

            if (info.Data != null && info.Data.HasKey<Palette>("palette"))
            {
                GeneratePalette(info.Data.Get<Palette>("palette"));
            }
            
            // The index given to Init comes back as the click argument: 0 for palette and 1 for
            // back.
            _paletteButton.Init(0);
            _backButton.Init(1);
            
            _paletteButton.OnClick += HandleButtonClick;
            _backButton.OnClick += HandleButtonClick;
            
            // This popup goes at center screen. (0, 0, 0)
            GetComponent<RectTransform>().localPosition = Vector3.zero;
            
            base.Begin(info, anim);
        }

        public override void Dismiss(PopupAnim anim = PopupAnim.Fade)
        {
            base.Dismiss(anim);
        }

        /// <summary>
        /// Adds one child per palette colour under _paletteParent, each with a RectTransform and an
        /// Image tinted to that colour. An empty colour array adds nothing.
        /// </summary>
        private void GeneratePalette(Palette palette)
        {
            for (int i = 0; i < palette.Colors.Length; ++i)
            {
                GameObject go = new GameObject("Color" + i);
                RectTransform rect = go.AddComponent<RectTransform>();
                rect.SetParent(_paletteParent);
                rect.Reset();

                Image image = go.AddComponent<Image>();
                image.color = palette.Colors[i];
            }
        }

        /// <summary>
        /// Only the back button plays the click sound, and only the palette button reports to the
        /// callback, always with 0.
        /// </summary>
        private void HandleButtonClick(int index)
        {
            if (index == 0)
            {
                if (null != _callback)
                {
                    _callback(index);
                }
            }
            else
            {
                AbstractSingleton<SoundProxy>.Instance.PlaySFX(Sounds.BUTTONS_B[1], SoundProxy.BUTTON_VOLUME, 0f);
            }
            
            SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay();
        }
        
        
    }
}
