/*
 * Offers a hint purchase with Cancel (0) and a purchase button (1). Title and message come from
 * the overlay data when present, otherwise from localized text. Pressing the purchase button
 * queues the "HintsPurchasingPopup" overlay, flagged as the main-menu version. Either button then
 * dismisses the current overlay, while Escape calls this popup's own Dismiss.
 */
using UnityEngine;
using System;
using TMPro;

namespace LandeTor
{
public class KamiPopupHintOffer : AbstractPopup
{
	[Header("References")]
	[SerializeField]
	TextMeshProUGUI _titleText;
	[SerializeField]
	TextMeshProUGUI _messageText;

	[SerializeField]
	RectTransform _buttonContainer;
	[SerializeField]
	GameObject _buttonPrefab;

	Action<string> _callback;
	Action<int> _intCallback;

	KeyboardHolder _keyboardHolder;

	public override void Begin(OverlayInfo info, PopupAnim anim = PopupAnim.Fade)
	{
		if (info.Data != null && info.Data.HasKeyString("Title"))
		{
			_titleText.text = info.Data.GetString("Title");
		}
		else
		{
			_titleText.text = I2.Loc.ScriptLocalization.Get("_HINTSALE_TITLE");
		}
		if (info.Data != null && info.Data.HasKeyString("Message"))
		{
			_messageText.text = info.Data.GetString("Message");
		}
		else
		{
			// Every "[PERC]" in the localized body is replaced by the online manager's
			// HintOfferPopup text.
			_messageText.text = I2.Loc.ScriptLocalization.Get("_HINTSALE_BODY").Replace("[PERC]", SingletonPrefab<OnlineManager>.Instance.HintOfferPopup);
		}
		if (info.Data != null) 
		{
			if (info.Data.HasKey<Action<string>>("Callback"))
			{
				_callback = info.Data.Get<Action<string>>("Callback");
			}
			else if (info.Data.HasKey<Action<int>>("Callback"))
			{
				_intCallback = info.Data.Get<Action<int>>("Callback");
			}
		}
		string[] buttons = new string[] {I2.Loc.ScriptLocalization.Get("_POPB_CANCEL"), I2.Loc.ScriptLocalization.Get("_HINTSALE_BUTTON")};
		if (buttons != null)
		{
			int index = -1;
			while(++index < buttons.Length)
			{
				GameObject buttonObj = Instantiate(_buttonPrefab);
				buttonObj.transform.SetParent(_buttonContainer);
				buttonObj.transform.localScale = Vector3.one;
				var button = buttonObj.GetComponent<KamiPopupGenericButton>();
				button.Init(buttons[index], index);
				button.OnClick += HandleButtonClick;
			}
		}

		transform.localPosition = Vector3.zero;

		base.Begin(info, anim);
	}

	public override void Dismiss(PopupAnim anim = PopupAnim.Fade)
	{
		base.Dismiss(anim);
	}

	void Update()
	{
		// Escape calls Dismiss directly instead of going through DismissCurrentOverlay as the
		// buttons do.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Dismiss(PopupAnim.Fade);
		}
	}

	void HandleButtonClick(int index)
	{
		KeyboardController.CloseAll();
		
		if(index == 1)
		{
			SObject queueObj = new SObject();
			queueObj.AddBool("MainMenuVersion", true);
			// The purchase popup is queued before this overlay is dismissed below.
			SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo ("HintsPurchasingPopup", queueObj), new PopupSettings (PopupAnim.VerticalMoveFade, false));
		}

		SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay();
	}
}
}
