/*
 * Shows a waiting popup whose title, extra buttons and cancel button are all optional and come
 * from OverlayInfo.Data. Pressing any button passes that button's index to the caller's callback
 * and then dismisses the current overlay.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LandeTor
{
	public class CylevoPopupWaiting : AbstractPopup
	{
		public override void Begin(OverlayInfo info, PopupAnim anim = PopupAnim.Fade)
		{
			// Each key is checked before it is read, so a popup without data, or with only some
			// keys, still opens using the prefab defaults.
			if (info.Data != null)
			{
				if (info.Data.HasKey<Action<int>>("callback"))
				{
					this._callback = info.Data.Get<Action<int>>("callback");
				}
				if (info.Data.HasKeyString("title"))
				{
					this._titleText.text = info.Data.GetString("title");
				}
				if (info.Data.HasKey<string[]>("buttons"))
				{
					string[] buttonLabels = info.Data.Get<string[]>("buttons");
					if (buttonLabels != null)
					{
						// Each created button reports its position in the label array as its
						// index, starting at 0.
						for (int i = 0; i < buttonLabels.Length; i++)
						{
							GameObject buttonObject = UnityEngine.Object.Instantiate<GameObject>(this._buttonPrefab);
							buttonObject.transform.SetParent(this._buttonContainer);
							CylevoPopupGenericButton button = buttonObject.GetComponent<CylevoPopupGenericButton>();
							button.Init(buttonLabels[i], i, 1f);
							button.OnClick += this.HandleButtonClick;
						}
					}
				}
				if (info.Data.HasKeyBool("cancel") && this._cancelButton != null)
				{
					// The cancel button is always wired up when the "cancel" key is present, even
					// when its value hides the button; it reports index 1, the same index as the
					// second created button.
					this._cancelButton.gameObject.SetActive(info.Data.GetBool("cancel"));
					this._cancelButton.Init(1);
					this._cancelButton.OnClick += this.HandleButtonClick;
				}
			}
			// The popup is centred in its parent before the base opening animation runs.
			base.GetComponent<RectTransform>().localPosition = Vector3.zero;
			base.Begin(info, anim);
		}

		public override void Dismiss(PopupAnim anim = PopupAnim.Fade)
		{
			base.Dismiss(anim);
		}

		private void HandleButtonClick(int index)
		{
			if (this._callback != null)
			{
				this._callback(index);
			}
			SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay(true, null);
		}

		[Header("References")]
		[SerializeField]
		private TextMeshProUGUI _titleText;

		[SerializeField]
		private RectTransform _buttonContainer;

		[SerializeField]
		private GameObject _buttonPrefab;

		[SerializeField]
		private CylevoPopupGenericButton _cancelButton;

		private Action<int> _callback;
	}
}
