/*
 * Asks for a code in one text field, with Cancel (0) and Done (1) buttons. Begin takes an optional
 * title, message and "Callback" from the overlay data, and sets up the field and its keyboard
 * holder. On Done, the text goes to the string callback, or is parsed for the int callback, or
 * goes to CodeManager when neither callback was given. Either button then dismisses the current
 * overlay.
 */
using UnityEngine;
using System;
using TMPro;

namespace LandeTor
{
public class KamiPopupGift : AbstractPopup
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

	[SerializeField]
	TextMeshProUGUI _errorText;

	[SerializeField]
	KamiPopupTextField _fieldGift;
	Action<string> _callback;
	Action<int> _intCallback;

	string _usernameMissingError;
	string _passwordMissingError;

	KeyboardHolder _keyboardHolder;

	public override void Begin(OverlayInfo info, PopupAnim anim = PopupAnim.Fade)
	{
		// Data may be null, so each read is guarded. A missing title falls back to localized text.
		if (info.Data != null && info.Data.HasKeyString("Title"))
		{
			_titleText.text = info.Data.GetString("Title");
		}
		else
		{
			_titleText.text = I2.Loc.ScriptLocalization.Get("_POPT_CODE");
		}
		if (info.Data != null && info.Data.HasKeyString("Message"))
		{
			_messageText.text = info.Data.GetString("Message");
		}
		if (info.Data != null) 
		{
			// Only one callback is kept. When a string callback is present, an int one under the
			// same key is not read.
			if (info.Data.HasKey<Action<string>>("Callback"))
			{
				_callback = info.Data.Get<Action<string>>("Callback");
			}
			else if (info.Data.HasKey<Action<int>>("Callback"))
			{
				_intCallback = info.Data.Get<Action<int>>("Callback");
			}
		}
		string[] buttons = new string[] {I2.Loc.ScriptLocalization.Get("_POPB_CANCEL"), I2.Loc.ScriptLocalization.Get("_POPB_DONE")};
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

		_fieldGift.Init(35);

		transform.localPosition = Vector3.zero;
		_keyboardHolder = new KeyboardHolder();
		_keyboardHolder.Init(transform, new RectTransform[] { _fieldGift.GetComponent<RectTransform>() });

		base.Begin(info, anim);
	}

	public override void Dismiss(PopupAnim anim = PopupAnim.Fade)
	{
		base.Dismiss(anim);
	}

	void Update()
	{
		_keyboardHolder.Update();
	}

	void HandleButtonClick(int index)
	{
		KeyboardController.CloseAll();

		if(index == 1)
		{
			if((_callback == null) && (_intCallback == null))
			{
				CodeManager.Instance.TypedCode(_fieldGift.String);
			}
			else if(_callback != null)
			{
				_callback(_fieldGift.String);
			}
			else
			{
				// A failed parse of empty, non-numeric or out-of-range text leaves the default, so
				// "abc" gives 1 and "12" gives 12.
				int amount = 1;
				try
				{
					amount = Int32.Parse(_fieldGift.String);
				}
				catch(Exception)
				{
				}
				_intCallback(amount);
			}
		}
		
		// Runs for Cancel as well as Done.
		SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay();
	}
	
	void ShowError(string error)
	{
		_errorText.gameObject.SetActive(true);
		_errorText.text = error;
	}

}
}
