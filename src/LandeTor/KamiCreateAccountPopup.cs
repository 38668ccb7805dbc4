/*
 * Runs a sign-up form with username, password and password-confirmation fields, prefilled from
 * optional overlay data, and reports the outcome through a callback that takes a result code,
 * username, password and flag. Begin reads the localized error texts and the callback, sets up a
 * keyboard holder over the three fields, builds the button row, and wires those buttons and a
 * separate cancel button to HandleButtonClick. Index 0 cancels. Index 1 runs the checks and
 * invokes the callback and dismisses only when none of them failed. Update uses the keyboard
 * holder, so it relies on Begin having run first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TMPro;
using Crosstales.BWF;
using Crosstales.BWF.Model;
using System.Linq;

namespace LandeTor
{
public class KamiCreateAccountPopup : AbstractPopup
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
	KamiPopupTextField _fieldPasswordReentry;

	[SerializeField]
	TextMeshProUGUI _usernameErrorText;
	[SerializeField]
	TextMeshProUGUI _passwordErrorText;

	[SerializeField]
	KamiPopupGenericButton _cancelButton;

	List<KamiPopupGenericButton> _buttons;

	string _usernameMissingError;
	string _usernameTooShortError;
	string _usernameTooLongError;
	string _usernameInvalidError;
	string _passwordMissingError;
	string _passwordsDontMatchError;
	string _passwordTooShortError;
	
	public TMPro.TextMeshProUGUI _DebugA;
    
	Action<int, string, string, bool> _callback;

	KeyboardHolder _keyboardHolder;

	/// <summary>
	/// Passed as the callback's fourth argument on success; it stays false unless the data carries
	/// a bool "oldId".
	/// </summary>
	bool _setOldId;

	public override void Begin(OverlayInfo info, PopupAnim anim = PopupAnim.Fade)
	{
		_usernameMissingError = I2.Loc.ScriptLocalization.Get("_AC_SIGNUPNAMEMISS");
		_usernameTooShortError = I2.Loc.ScriptLocalization.Get("_AC_SIGNUPNAMESHORT");
		_usernameTooLongError = I2.Loc.ScriptLocalization.Get("_AC_SIGNUPNAMELONG");
		_usernameInvalidError = I2.Loc.ScriptLocalization.Get("_AC_SIGNUPNAMEINVALID");
		_passwordMissingError = I2.Loc.ScriptLocalization.Get("_AC_SIGNUPPASSMISS");
		_passwordsDontMatchError = I2.Loc.ScriptLocalization.Get("_AC_SIGNUPPASSMATCH");
		_passwordTooShortError = I2.Loc.ScriptLocalization.Get("_AC_SIGNUPPASSSHORT");
		
		_callback = info.Data.Get<Action<int, string, string, bool>>("callback");

		_keyboardHolder = new KeyboardHolder();
		_keyboardHolder.Init(transform, new RectTransform[] { _fieldUser.GetComponent<RectTransform>(), _fieldPassword.GetComponent<RectTransform>(), _fieldPasswordReentry.GetComponent<RectTransform>() });

		string username = info.Data.GetString("username");
		if (username != null)
		{
			_fieldUser.SetString(username);
		}
		string password = info.Data.GetString("password");
		if (password != null)
		{
			_fieldPassword.SetString(password);
			_fieldPasswordReentry.SetString(password);
		}
		if (info.Data.HasKeyBool("oldId"))
		{
			_setOldId = info.Data.GetBool("oldId");
		}
		// A "title" key switches to one-button mode. Only Done is built, and cancelling then goes
		// through _cancelButton alone.
		bool twoButtonMode = false;
		if (info.Data.HasKeyString("title"))
		{
			twoButtonMode = true;
			_titleText.text = info.Data.GetString("title");
		}
		// Any incoming "error" string is shown in the username error label, whatever field it
		// concerns.
		string error = info.Data.GetString("error");
		if (error != null)
		{
			ShowUsernameError(error);
		}

		string[] buttons = new string[] { I2.Loc.ScriptLocalization.Get("_POPB_CANCEL"), I2.Loc.ScriptLocalization.Get("_POPB_DONE") };
		if (twoButtonMode)
		{
			buttons = new string[] { I2.Loc.ScriptLocalization.Get("_POPB_DONE") };
		}

		Camera theput = SingletonPrefab<OverlayManager>.GetInstance().OverlayCamera;
		_buttons = new List<KamiPopupGenericButton>();
		if (buttons != null)
		{
			int index = -1;
			while(++index < buttons.Length)
			{
				GameObject buttonObj = Instantiate(_buttonPrefab);
				buttonObj.transform.SetParent(_buttonContainer);
				buttonObj.transform.localScale = Vector3.one;
				var button = buttonObj.GetComponent<KamiPopupGenericButton>();
				// In normal mode Cancel gets 0 and Done gets 1. In one-button mode the lone Done
				// button gets 0 + 1 = 1, so it still reaches the validation branch.
				button.Init(buttons[index], twoButtonMode ? index + 1 : index, theput);
				button.OnClick += HandleButtonClick;
				button.ForceTouchInputs = true;
				_buttons.Add(button);
			}
		}
		GetComponent<RectTransform>().localPosition = Vector3.zero;
		
		_cancelButton.ForceTouchInputs = true;
		// Initialised with 0, the value HandleButtonClick treats as cancel.
		_cancelButton.Init(0, theput);
		_cancelButton.OnClick += HandleButtonClick;

		base.Begin(info, anim);
	}

	public override void Dismiss(PopupAnim anim = PopupAnim.Fade)
	{
		// Unsubscribes and forgets the buttons built in Begin before the base dismissal runs.
		foreach(var button in _buttons)
		{
			button.OnClick -= HandleButtonClick;
		}
		_buttons.Clear();

		base.Dismiss(anim);
	}

	void HandleButtonClick(int index)
	{
		// Errors from an earlier attempt are hidden first, so only this attempt's failures stay
		// visible.
		_usernameErrorText.gameObject.SetActive(false);
		_passwordErrorText.gameObject.SetActive(false);

		KeyboardController.CloseAll();

		switch (index)
		{
		case 0:
			if (_callback != null)
			{
				_callback.Invoke(0, null, null, false);
			}
			SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay();
			break;

		case 1:
			// Set whenever any check fails. The username checks and the password checks are
			// separate chains, so both labels can show at once. The bad-word and "KAMI" test sits
			// at the end of the password chain, so it runs only when the password is long enough
			// and matches its re-entry. For example, "KamiFan" with matching valid passwords gets
			// the invalid-name error, but with mismatched passwords only the mismatch error
			// appears.
			bool done = false;
			if (_fieldUser.String == _fieldUser.DefaultText)
			{
				done = true;
				ShowUsernameError(_usernameMissingError);
			}
			else if (_fieldUser.String == null || _fieldUser.String.Length < MainConfig.MIN_USERNAME_LENGTH)
			{
				done = true;
				ShowUsernameError(_usernameTooShortError);
			}
			else if (_fieldUser.String.Length > MainConfig.MAX_USERNAME_LENGTH)
			{
				done = true;
				ShowUsernameError(_usernameTooLongError);
			}
			if (_fieldPassword.String == _fieldPassword.DefaultText)
			{
				done = true;
				ShowPasswordError(_passwordMissingError);
			}
			// This starts a new chain rather than continuing the missing-password check, so a
			// message set here replaces the missing-password text in the same label.
			if (_fieldPassword.String == null || _fieldPassword.String.Length < MainConfig.MIN_PASSWORD_LENGTH)
			{
				done = true;
				ShowPasswordError(_passwordTooShortError);
			}
			else if (_fieldPassword.String != _fieldPasswordReentry.String)
			{
				done = true;
				ShowPasswordError(_passwordsDontMatchError);
			}
			else if (BWFManager.Contains(_fieldUser.String, ManagerMask.BadWord, GetSources()) || _fieldUser.String.ToUpper().Contains("KAMI"))
			{
				done = true;
				ShowUsernameError(_usernameInvalidError);
			}
			if (!done)
			{
				if (_callback != null)
				{
					// Success passes the raw field strings and the oldId flag with result code 1.
					_callback.Invoke(1, _fieldUser.String, _fieldPassword.String, _setOldId);
				}
				SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay();
			}
			break;
		}
	}

	void Update()
	{
		_keyboardHolder.Update();
	}

	void ShowUsernameError(string error)
	{
		_usernameErrorText.gameObject.SetActive(true);
		_usernameErrorText.text = error;
	}

	void ShowPasswordError(string error)
	{
		_passwordErrorText.gameObject.SetActive(true);
		_passwordErrorText.text = error;
	}

	string[] GetSources()
	{
		// Gathers the names of every filter source known to BWFManager, so the bad-word check runs
		// against all of them.
		var sources = BWFManager.Sources(ManagerMask.All);
		return sources.Select(s => s.Name).ToArray();
	}

}

}
