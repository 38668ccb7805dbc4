/*
 * Offers register (0), login (1) and cancel (2) through three prebuilt buttons. It passes the
 * pressed index to the "callback" action and dismisses the current overlay on any press.
 */
using UnityEngine;
using System;

namespace LandeTor
{

public class KamiPopupRegisterLogin : AbstractPopup
{
	[Header("References")]
	[SerializeField]
	KamiPopupGenericButton _registerButton;
	[SerializeField]
	KamiPopupGenericButton _loginButton;
	[SerializeField]
	KamiPopupGenericButton _cancelButton;

	Action<int> _callback;

	public override void Begin(OverlayInfo info, PopupAnim anim = PopupAnim.Fade)
	{
		_callback = info.Data.Get<Action<int>>("callback");

		// These indices are what HandleButtonClick receives and forwards to the callback.
		_registerButton.Init(0);
		_loginButton.Init(1);
		_cancelButton.Init(2);
		_registerButton.OnClick += HandleButtonClick;
		_loginButton.OnClick += HandleButtonClick;
		_cancelButton.OnClick += HandleButtonClick;

		GetComponent<RectTransform>().localPosition = Vector3.zero;

		base.Begin(info, anim);
	}

	public override void Dismiss(PopupAnim anim = PopupAnim.Fade)
	{
		base.Dismiss(anim);
	}

	void HandleButtonClick(int index)
	{
		if (_callback != null)
		{
			_callback.Invoke(index);
		}

		// Only cancel plays a button sound here, after the callback has run.
		if (index == 2)
		{
			AbstractSingleton<SoundProxy>.Instance.PlaySFX(Sounds.BUTTONS_B[1], SoundProxy.BUTTON_VOLUME);
		}

		SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay();
	}
}

}
