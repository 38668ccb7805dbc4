/*
 * Shows a title and body from the overlay data with a row of buttons built from its "buttons"
 * array, and passes the clicked button's index to the "callback" action before dismissing the
 * current overlay. An optional "height" key sets the popup height. The first frame the popup is
 * active, Update starts a coroutine that waits for the end of the frame. If the body then lays out
 * as one line, the coroutine sets the height to SINGLE_LINE_HEIGHT, overriding any given height.
 */
using UnityEngine;
using System;
using System.Collections;
using TMPro;

namespace LandeTor
{

public class KamiPopupGeneric : AbstractPopup
{
	const float SINGLE_LINE_HEIGHT = 428.81f;    
	
	[Header("References")]
	[SerializeField]
	TextMeshProUGUI _titleText;
	[SerializeField]
	TextMeshProUGUI _bodyText;

	[SerializeField]
	RectTransform _buttonContainer;
	[SerializeField]
	GameObject _buttonPrefab;

	Action<int> _callback;

	/// <summary>
	/// Set by Begin and cleared by Update on the first active frame, so the line check runs once
	/// per Begin.
	/// </summary>
	bool _waitingToCheckLineHeight = false;

	public override void Begin(OverlayInfo info, PopupAnim anim = PopupAnim.Fade)
	{
		_callback = info.Data.Get<Action<int>>("callback");
		
		_titleText.text = info.Data.GetString("title");
		_bodyText.text = info.Data.GetString("body");
		if (info.Data.HasKeyFloat("height"))
		{
			RectTransform r = GetComponent<RectTransform>();
			r.sizeDelta = new Vector2(r.sizeDelta.x, info.Data.GetFloat("height"));
		}
		
		string[] buttons = info.Data.Get<string[]>("buttons");
		if (buttons != null)
		{
			int index = -1;
			// Indices follow array order. For example, {"No", "Yes"} reports 0 for No and 1 for
			// Yes.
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

		GetComponent<RectTransform>().localPosition = Vector3.zero;
		_waitingToCheckLineHeight = true;
		
		base.Begin(info, anim);
	}

	private void Update()
	{
		if (_waitingToCheckLineHeight && gameObject.activeSelf)
		{
			_waitingToCheckLineHeight = false;
			StartCoroutine(WaitCheckLineCount());
		}
	}

	System.Collections.IEnumerator WaitCheckLineCount()
	{
		// Waiting for the end of the frame lets TextMeshPro lay out the new body, so
		// textInfo.lineCount reflects it.
		yield return new WaitForEndOfFrame();
		if (_bodyText.textInfo.lineCount == 1)
		{
			RectTransform r = GetComponent<RectTransform>();
			r.sizeDelta = new Vector2(r.sizeDelta.x, SINGLE_LINE_HEIGHT);
		}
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

		SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay();
	}
}

}
