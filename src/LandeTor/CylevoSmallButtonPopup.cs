/*
 * Shows a popup with a title and a row of buttons built from OverlayInfo.Data. A click passes the
 * button's index to the caller's callback and then dismisses the current overlay. Unlike the
 * waiting popup, this one reads its keys without checking that they exist.
 */
using System;
using TMPro;
using UnityEngine;

namespace LandeTor
{
	public class CylevoSmallButtonPopup : AbstractPopup
	{
		public override void Begin(OverlayInfo info, PopupAnim anim = PopupAnim.Fade)
		{
			// The "callback", "title" and "buttons" keys are read without checks, so Data must be
			// present; a null button array just produces no buttons.
			this._callback = info.Data.Get<Action<int>>("callback");
			this._titleText.text = info.Data.GetString("title");
			string[] buttonLabels = info.Data.Get<string[]>("buttons");
			if (buttonLabels != null)
			{
				for (int i = 0; i < buttonLabels.Length; i++)
				{
					GameObject buttonObject = UnityEngine.Object.Instantiate<GameObject>(this._buttonPrefab);
					buttonObject.transform.SetParent(this._buttonContainer);
					// SetParent keeps the world transform by default, so the scale is reset to one
					// so that each button is not shrunk or stretched by the container's scale.
					buttonObject.transform.localScale = Vector3.one;
					CylevoPopupGenericButton button = buttonObject.GetComponent<CylevoPopupGenericButton>();
					button.Init(buttonLabels[i], i, 1f);
					button.OnClick += this.HandleButtonClick;
				}
			}
			base.GetComponent<RectTransform>().localPosition = Vector3.zero;
			base.Begin(info, anim);
		}

		public override void Dismiss(PopupAnim anim = PopupAnim.Fade)
		{
			base.Dismiss(anim);
		}

		/// <summary>
		/// The callback runs before the dismissal, so it still sees the popup as the current
		/// overlay.
		/// </summary>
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

		private Action<int> _callback;
	}
}
