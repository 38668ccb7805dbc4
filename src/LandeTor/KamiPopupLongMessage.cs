/*
 * Builds a row of buttons from the "buttons" array in the overlay data. On any click it passes
 * that button's array index to the "callback" action and dismisses the current overlay. Begin sets
 * no text and no height itself.
 */
using UnityEngine;
using System;

namespace LandeTor
{
public class KamiPopupLongMessage : AbstractPopup
{
	const float SINGLE_LINE_HEIGHT = 428.81f;
    
	[Header("References")]
	[SerializeField]
	RectTransform _buttonContainer;
	[SerializeField]
	GameObject _buttonPrefab;

	Action<int> _callback;

	public override void Begin(OverlayInfo info, PopupAnim anim = PopupAnim.Fade)
	{
        
		_callback = info.Data.Get<Action<int>>("callback");
        
       
		string[] buttons = info.Data.Get<string[]>("buttons");
		if (buttons != null)
		{
			int index = -1;
			// The pre-increment starts at 0, so three labels get indices 0, 1 and 2.
			while (++index < buttons.Length)
			{
				GameObject buttonObj = Instantiate(_buttonPrefab);
				buttonObj.transform.SetParent(_buttonContainer);
				buttonObj.transform.localScale = Vector3.one;
				var button = buttonObj.GetComponent<KamiPopupGenericButton>();
				button.Init(buttons[index], index);
				button.OnClick += HandleButtonClick;
			}
		}
        
		GetComponent<RectTransform>().localPosition = Vector3.zero;
        
		base.Begin(info, anim);
	}

	public override void Dismiss(PopupAnim anim = PopupAnim.Fade)
	{
		base.Dismiss(anim);
	}

	void HandleButtonClick(int index)
	{
		// The callback is optional; the dismissal below happens either way.
		if (_callback != null)
		{
			_callback.Invoke(index);
		}

		SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay();
	}
}
}
