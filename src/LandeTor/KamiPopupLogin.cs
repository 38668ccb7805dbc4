/*
 * Collects a username and password, prefilled from optional overlay data. It reports through
 * "callback" with 0 for Cancel, or with 1 plus both strings for Done. Begin also shows any
 * incoming error and sets up a keyboard holder over both fields, which Update drives every frame.
 * Done dismisses only when both fields hold real text; otherwise the error label names the first
 * missing one and the popup stays open.
 */
using UnityEngine;
using System;
using TMPro;

namespace LandeTor
{

public class KamiPopupLogin : AbstractPopup
{
	[Header("References")]
	[SerializeField]
	TextMeshProUGUI _titleText;

	[SerializeField]
	RectTransform _buttonContainer;
	[SerializeField]
	GameObject _buttonPrefab;

	[SerializeField]
	KamiPopupTextField _fieldUser;
	[SerializeField]
	KamiPopupTextField _fieldPassword;

	[SerializeField]
	TextMeshProUGUI _errorText;

	Action<int, string, string> _callback;

	string _usernameMissingError;
	string _passwordMissingError;

	KeyboardHolder _keyboardHolder;

	public override void Begin(OverlayInfo info, PopupAnim anim = PopupAnim.Fade)
	{
		_usernameMissingError = I2.Loc.ScriptLocalization.Get("_AC_SIGNUPNAMEMISS");
		_passwordMissingError = I2.Loc.ScriptLocalization.Get("_AC_SIGNUPPASSMISS");
		
		_callback = info.Data.Get<Action<int, string, string>>("callback");

		string username = info.Data.GetString("username");
		if (username != null)
		{
			_fieldUser.SetString(username);
		}
		string password = info.Data.GetString("password");
		if (password != null)
		{
			_fieldPassword.SetString(password);
		}
		string error = info.Data.GetString("error");
		if (error != null)
		{
			ShowError(error);
		}

		string[] buttons = new string[] { I2.Loc.ScriptLocalization.Get("_POPB_CANCEL"), I2.Loc.ScriptLocalization.Get("_POPB_DONE") };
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
		_keyboardHolder = new KeyboardHolder();
		_keyboardHolder.Init(transform, new RectTransform[] { _fieldUser.GetComponent<RectTransform>(), _fieldPassword.GetComponent<RectTransform>() });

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

		switch (index)
		{
		case 0:
			if (_callback != null)
			{
				_callback.Invoke(0, null, null);
			}

			// When Cancel is pressed and the username starts with "C?", the rest is entered as a
			// code, so "C?ABC" passes "ABC" to CodeManager. The cancel callback has already run by
			// then.
			if (_fieldUser.String != null && _fieldUser.String.IndexOf("C?") == 0)
			{
				CodeManager.Instance.TypedCode(_fieldUser.String.Substring(2));
			}
			SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay();
			break;

		case 1:
			// A field counts as missing when it is null, empty or still equal to its default text.
			// The username is checked first, so only one error shows at a time.
			if (_fieldUser.String == null || _fieldUser.String.Length == 0 || _fieldUser.String == _fieldUser.DefaultText)
			{
				ShowError(_usernameMissingError);
			}
			else if (_fieldPassword.String == null || _fieldPassword.String.Length == 0 || _fieldPassword.String == _fieldPassword.DefaultText)
			{
				ShowError(_passwordMissingError);
			}
			else
			{
				if (_callback != null)
				{
					_callback.Invoke(1, _fieldUser.String, _fieldPassword.String);
				}
				SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay();
			}
			break;
		}
	}
	
	/// <summary>
	/// One label serves both errors, so each call replaces the previous message.
	/// </summary>
	void ShowError(string error)
	{
		_errorText.gameObject.SetActive(true);
		_errorText.text = error;
	}

}
}
