/*
 * Lets the player pick a hint from a scroller, spend credits on it, or cancel. Begin finds the
 * scene's HintManager, fills the HintsScroller with the possible and used hints, and reads an
 * optional callback and a firstTime flag from the info data. A picked hint goes through
 * HintManager, and its result either opens the purchasing popup or reports back through the
 * callback.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

using TMPro;
using Parse;
using DG.Tweening;

namespace LandeTor
{
	public class HintsPopup : AbstractPopup {

		private const float DEACTIVATED_ALPHA = 0.1f;

		[SerializeField] private KamiPopupGenericButton _creditsButton;
		[SerializeField] private KamiPopupGenericButton _cancelButton;
		[SerializeField] private TextMeshProUGUI _creditsText;
		[SerializeField] private TextMeshProUGUI _messageText;
		[SerializeField] private GameObject _outOfHintsMessage;

		private HintManager _hintManager;
		private HintsScroller _hintsScroller;
		
		private CanvasGroup _creditsCanvas;
		private System.Action<int> _callback;
		private bool _thisPopupReqHint;
		
		public override void Begin(OverlayInfo info, PopupAnim anim = PopupAnim.Fade) 
		{
			_canvasGroup = GetComponent<CanvasGroup>();
			_hintManager = FindObjectOfType<HintManager>();
			_hintsScroller = GetComponentInChildren<HintsScroller>();

			_hintManager.Init();
			// The parent must have a Canvas; its world camera is handed to the scroller.
			_hintsScroller.Populate(_hintManager.HintsPossible, _hintManager.GetNumHintsUsed(), transform.parent.GetComponent<Canvas>().worldCamera);
			_hintsScroller.EventHintSelected += HandleHintSelected;

			_messageText.text = I2.Loc.ScriptLocalization.Get("_HINT_NEEDQ");

			if ((info != null) && (info.Data != null))
			{
				if (info.Data.HasKey<System.Action<int>>("callback"))
				{
					_callback = info.Data.Get<System.Action<int>>("callback");
				}

				// First-time popups are shortened and hide the credits button and count.
				if (info.Data.HasKeyBool("firstTime") && info.Data.GetBool("firstTime"))
				{
					RectTransform rect = GetComponent<RectTransform>();
					rect.sizeDelta = new Vector2(rect.sizeDelta.x, 546.9f);

					_creditsButton.gameObject.SetActive(false);
					_creditsText.gameObject.SetActive(false);
				}
			}

			InitButtons();

	        SoundProxy.Instance.PlaySFX("HintPopupAppear");
			
			base.Begin(info, anim);
		}

		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				CancelButtonPressed(_cancelButton.Index);
			}
		}

		public override void Dismiss(PopupAnim anim = PopupAnim.Fade)
		{
			_hintsScroller.EventHintSelected -= HandleHintSelected;
			base.Dismiss(anim);
		}

		private void HandleHintSelected(int index)
		{
			HintButtonPressed(index);
		}

		private void GetMoreCreditsButtonPressed( int index )
		{
			ShowPurchasingOverlay();
		}

		private void CancelButtonPressed( int index )
		{
			if (_callback != null)
			{
				_callback(0);
			}
			
			OverlayManager.Instance.DismissCurrentOverlay();
			SoundProxy.Instance.PlaySFX(Sounds.BUTTONS_B[1], SoundProxy.BUTTON_VOLUME);
		}

		private void HintButtonPressed( int index )
		{
			SoundProxy.Instance.PlaySFX("rewardDING");

			// With a credit, the scroller plays its activation first and selects when that ends.
			// Without one, HintManager is asked at once, and its answer decides whether the
			// purchasing popup opens.
			if (SaveLoadManager.Instance.GetCredits() >= 1) 
			{
				_hintsScroller.ActivateHint(index, () =>
				{
					SelectHint(index);
				});
			}
			else
			{
				SelectHint(index);
			}
		}

		private void SelectHint( int index )
		{
			// Only the first selection per popup reaches HintManager; later taps, including those
			// during the activation, are ignored.
			if (_thisPopupReqHint){return;}

			_thisPopupReqHint = true;

			if (_callback != null)
			{
				// When the popup was opened with a callback, the manager resets before selecting;
				// both paths answer through HintsSelectedCallback.
				_hintManager.ResetThenHintSelected(index, HintArrivalType.Full, HintsSelectedCallback);
			}
			else
			{
				_hintManager.HintSelected(index, HintArrivalType.Full, HintsSelectedCallback);
			}
		}

		private void HintsSelectedCallback( int index )
		{
			// A result of 0 opens purchasing with the ran-out message; any other result reports 0,
			// the same value Cancel sends.
			if (index == 0)
			{
				ShowPurchasingOverlay(I2.Loc.ScriptLocalization.Get("_HINT_RANOUT"));
			}
			else if (_callback != null)
			{
				_callback(0);
			}
		}

		private void ShowPurchasingOverlay( string message = "" )
		{
			_hintManager.PurchasingPopup(message, _messageText.text, _callback, HintArrivalType.Full);
		}

		private void InitButtons()
		{
			SetCreditsText();
			
			_cancelButton.Init(I2.Loc.ScriptLocalization.Get("_POPB_CANCEL"), 3, 1f);
		}

		private void SetCreditsText()
		{
			string creditsStr = _hintManager.GetCredits() + "";

			// A Credits value of -1 means unlimited and shows INFINITE instead of the number.
			if (_hintManager.Credits == -1)
			{
				creditsStr = "INFINITE";
			}

			_creditsText.text = I2.Loc.ScriptLocalization.Get("_HINT_DISPLAY") + " " + creditsStr;
		}

		private void OnEnable()
		{
			// Button handlers follow the enabled state, while the scroller event follows Begin and
			// Dismiss.
			_cancelButton.OnClick += CancelButtonPressed;
			_creditsButton.OnClick += GetMoreCreditsButtonPressed;
		}

		private void OnDisable()
		{
			_cancelButton.OnClick -= CancelButtonPressed;
			_creditsButton.OnClick -= GetMoreCreditsButtonPressed;
		}

	}
}
