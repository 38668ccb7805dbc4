/*
 * Announces a reached rank with a single Claim button. Begin fills the title and body from the
 * "RankEntry" in the data and limits dismissal to its own name. It animates in with its own timing
 * instead of calling base.Begin. The "Callback" action runs at most once, on the first accepted
 * click or on Dismiss, because each call clears it afterwards.
 */
using UnityEngine;
using System;
using TMPro;

namespace LandeTor
{
public class KamiPopupRankGet : AbstractPopup
{
	[Header("References")]
	[SerializeField]
	TextMeshProUGUI _titleText;
	[SerializeField]
	TextMeshProUGUI _bodyText;
	[SerializeField]
	RectTransform _buttonContainer;
	[SerializeField]
	GameObject _buttonPrefab;

	Action _callback;

	KamiPopupGenericButton _button;

	bool _disabled;
	DateTime _startedAt;

	public override void Begin(OverlayInfo info, PopupAnim anim = PopupAnim.Fade)
	{
		_startedAt = DateTime.Now;
		SpecificDismissOnly = "KamiPopupRankGet";
        
		_callback = info.Data.GetAction("Callback");

		RankEntry r = info.Data.Get<RankEntry>("RankEntry");
		_titleText.text = I2.Loc.ScriptLocalization.Get(r.RankTitle);
		_bodyText.text = RankHelper.GetRankMessage(r);

		GameObject buttonObj = Instantiate(_buttonPrefab);
		buttonObj.transform.SetParent(_buttonContainer);
		buttonObj.transform.localScale = Vector3.one;
		_button = buttonObj.GetComponent<KamiPopupGenericButton>();
		_button.Init(I2.Loc.ScriptLocalization.Get("_POPB_CLAIM"), 0);
		_button.OnClick += HandleButtonClick;

		GetComponent<RectTransform>().localPosition = Vector3.zero;
        
		if (anim != PopupAnim.None)
		{
			AnimateIn(anim, 0.6f, 2.1f);
		}
	}

	public override void Dismiss(PopupAnim anim = PopupAnim.Fade)
	{
		if (_callback != null)
		{
			_callback.Invoke();
			_callback = null;
		}

		base.Dismiss(anim);
	}

	void HandleButtonClick(int index)
	{
		// Clicks within 1.5 seconds of Begin are ignored. A click at 1.2 s does nothing, while one
		// at 1.6 s claims.
		if ((DateTime.Now - _startedAt).TotalSeconds < 1.5) 
		{
			return;
		}
		if(_disabled)
		{
			return;
		}
		// Blocks every later click, so the sounds and animate-out run once.
		_disabled = true;

		if (_callback != null)
		{
			_callback.Invoke();
			_callback = null;
		}

		AbstractSingleton<SoundProxy>.Instance.PlaySFX("rewardDING", 1f);
		AbstractSingleton<SoundProxy>.Instance.PlayIntroDelayed(0.3f);

		// The click animates out itself rather than asking the overlay manager to dismiss.
		AnimateOut(PopupAnim.VerticalMoveFade);
	}
}

}
