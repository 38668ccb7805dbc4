/*
 * Shows a small prompt with an arrow that points at the level screen's reset button (type 0, the
 * default) or its hint button (any other type). Begin reads the message and flags from the overlay
 * data while the popup stays invisible. The Start coroutine then waits one frame, places the popup
 * and arrow with SetPosition, grows the content out of the arrow and pushes the message back
 * inside the screen if it overflows. Update handles tap-to-dismiss and the timeout countdown, and
 * both close the prompt through OverlayManager.
 */
using DG.Tweening;
using I2.Loc;
using System.Collections;
using TMPro;
using UnityEngine;

namespace LandeTor
{
    public class MiniPrompt : AbstractPopup
    {
        /// <summary>
        /// Extra x margin added when Start pushes an overflowing message holder back inside the
        /// screen.
        /// </summary>
        private const float WALL_PADDING = 15f;
        private const float TEXT_PADDING = 50;

        [SerializeField]
        private Transform _contentPivot;

        [SerializeField]
        private Transform _arrow;

        [SerializeField]
        private Transform _content;

		[SerializeField]
		private RectTransform _messageHolder;

        [SerializeField]
        private TextMeshProUGUI _messageText;

        [SerializeField]
        private KamiPopupGenericButton _closeButton;

        [SerializeField]
        private GameObject _offerPopup;

        [SerializeField]
        private TextMeshProUGUI _offerText;

        /// <summary>
        /// Set once a tap has closed the prompt, so Update stops reacting to input.
        /// </summary>
        private bool _dismissed;
        /// <summary>
        /// 0 selects the reset-button prompt and any other value the hint-button prompt; read from
        /// the overlay data in Begin.
        /// </summary>
        private int _type;
        private bool _forceNoDismiss;
        /// <summary>
        /// Seconds left before auto-dismiss, where a negative value means no timeout. It is set
        /// from ForceTimeout, or set to 2 by SetPosition for hint prompts that have none.
        /// </summary>
        private float _timeout = -1;
        
        public override void Begin(OverlayInfo info, PopupAnim anim = PopupAnim.Fade)
        {
            // Reset before reading, so data without a "type" key falls back to the reset prompt.
            _type = 0;
            if (info != null && info.Data != null && info.Data.HasKeyInt("type"))
            {
                _type = info.Data.GetInt("type");
            }

            bool reset = _type == 0;

            // Hidden up front so the offer panel shows only for a hint prompt when an offer
            // exists.
            if (_offerPopup != null)
            {
                _offerPopup.SetActive(false);
            }

            // Reset prompts keep this out-of-moves text; hint prompts replace it below.
            string message = ScriptLocalization.Get("_PUZ_OUTOFMOVES");
            if (!reset)
            {
                // When a hints offer exists, the offer panel shows the offer text with a leading
                // "-", and the message pool narrows below.
                bool isOffer = SingletonPrefab<OnlineManager>.Instance.HasHintsOffer();
                if (_offerPopup != null)
                {
                    _offerPopup.SetActive(isOffer);
                    if (isOffer)
                    {
                        _offerText.text = "-" + SingletonPrefab<OnlineManager>.Instance.HintOfferPopup;   
                    }
                }

                string[] messages = new string[]
                {
	                ScriptLocalization.Get("_HINT_MINIPOP1"),
	                ScriptLocalization.Get("_HINT_MINIPOP2"),
	                ScriptLocalization.Get("_HINT_MINIPOP3"),
	                ScriptLocalization.Get("_HINT_MINIPOP4"),
	                ScriptLocalization.Get("_HINT_MINIPOP5"),
	                ScriptLocalization.Get("_HINT_MINIPOP6"),
	                ScriptLocalization.Get("_HINT_MINIPOP7"),
	                ScriptLocalization.Get("_HINT_MINIPOP8"),
	                ScriptLocalization.Get("_HINT_MINIPOP9"),
	                ScriptLocalization.Get("_HINT_MINIPOP10")
                };
                int messageCount = messages.Length;

                // With an offer showing, only the first two hint messages are candidates.
                // Random.Range with ints excludes its upper bound, so the index is 0 or 1 here,
                // and 0 to 9 otherwise.
                if (isOffer)
                {
	                messageCount = 2;
                }
                
                // Choose a random message
                int sIndex = UnityEngine.Random.Range(0, messageCount);
                message = messages[sIndex];
                    
                AbstractSingleton<SoundProxy>.Instance.PlaySFX("MiniNeedHintPopup", 0.75f);
            }
            
            // Forced values from the data override anything chosen above, including the random
            // hint text.
            if (info != null && info.Data != null && info.Data.HasKeyString("ForceMessage"))
            {
                message = info.Data.GetString("ForceMessage");
            }

            if (info != null && info.Data != null && info.Data.HasKeyFloat("ForceTimeout"))
            {
                _timeout = info.Data.GetFloat("ForceTimeout");
            }

            if (info != null && info.Data != null && info.Data.HasKeyBool("ForceNoDismiss"))
            {
                _forceNoDismiss = info.Data.GetBool("ForceNoDismiss");
            }
            
            // Kept invisible until Start has positioned the popup, so it never appears at its
            // prefab position.
            _canvasGroup.alpha = 0f;
            _messageText.text = message;
            
            _closeButton.gameObject.SetActive(false);

            base.Begin(info, anim);
        }

        /// <summary>
        /// Runs as a coroutine. The end-of-frame wait lets the first frame finish before any
        /// positions are read, and alpha is restored only after that.
        /// </summary>
        private IEnumerator Start()
        {
            yield return new WaitForEndOfFrame();
            _canvasGroup.alpha = 1f;
            SetPosition(_type);

			// set the contents pivot so it appears to grow from the point
            if (PuzzleLayout.Wide())
            {
                _contentPivot.position = _arrow.position;
            }
            else
            {
                _contentPivot.position = new Vector3(_arrow.position.x, _contentPivot.position.y, _contentPivot.position.z);
            }

            // Reparenting with worldPositionStays true keeps the content where it is on screen, so
            // scaling the pivot up from zero makes it grow out of the arrow point (0.25 s, after
            // 0.1 s).
            _content.SetParent(_contentPivot, true);
            _contentPivot.transform.localScale = Vector3.zero;
            _contentPivot.DOScale(1f, 0.25f).SetEase(Ease.OutExpo).SetDelay(0.1f);

            // popupExtent is the holder's left edge, scaled by offset (0.85 when
            // LayoutHelper.IsIphoneX() is true). Example with offset 1: local x -300 and width 600
            // give -600; with a SCREEN_WIDTH of 1080, half is 540, so diff is 60 and the holder
            // moves right by 75. The correction always moves toward +x.
            float offset = (LayoutHelper.IsIphoneX() ? 0.85f : 1f);
            float popupExtent = (transform.localPosition.x* offset) - (_messageHolder.sizeDelta.x * offset * 0.5f);
            float halfScreen = AbstractScreen.SCREEN_WIDTH * 0.5f;
			if (Mathf.Abs(popupExtent) > halfScreen)
            {
                Debug.Log("IT OVERLAPS");
				float diff = Mathf.Abs(popupExtent) - halfScreen;
				_messageHolder.localPosition += new Vector3(diff + WALL_PADDING + (LayoutHelper.IsIphoneX() ? 30 : 0) , 0f, 0f);
            }
        }
        
        /// <summary>
        /// Taps close only hint prompts, and only without ForceNoDismiss; here reset prompts close
        /// only through the timeout.
        /// </summary>
        private void Update()
        {
            if (_dismissed) return;
        
            bool reset = _type == 0;
        
            if (!_forceNoDismiss && !reset && Input.GetMouseButtonDown(0))
            {
                _dismissed = true;
                SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay();
            }
        
            // A negative timeout skips the countdown; once it reaches zero the current overlay is
            // dismissed.
            if (_timeout >= 0)
            {
                _timeout -= Time.deltaTime;
                if (_timeout <= 0f)
                {
                    SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay();
                }
            }
        }

        /// <summary>
        /// The content shrinks to zero over 0.15 s, and the base class always gets PopupAnim.Delay,
        /// whatever anim the caller passed.
        /// </summary>
        public override void Dismiss(PopupAnim anim = PopupAnim.Fade)
        {
            _contentPivot.DOScale(0, 0.15f).SetEase(Ease.InQuad);
            
            base.Dismiss(PopupAnim.Delay);
        }

		/// <summary>
		/// Finds the target button on the level screen and punches its "Image" child. It then
		/// converts the button's screen position through the canvas camera into world space and
		/// then into the popup's local space. Narrow layouts put the popup at the button's x at a
		/// fixed local y and line the arrow up with it. Wide layouts put the arrow at a fixed world
		/// x and the button's y, turned 90 degrees, with the holder beside it.
		/// </summary>
		private void SetPosition(int type, bool punchScale = true)
		{
			LevelScreen levelScreen = Object.FindObjectOfType<LevelScreen>();

			Camera cam = transform.parent.GetComponent<Canvas>().worldCamera;
			Vector3 buttonPos = Vector3.zero;
			Transform buttonTransform = null;
			float punchAmount = 0.4f;

			if (type == 0)
			{
				buttonTransform = levelScreen.GetResetButtonTransform();
				buttonPos = levelScreen.GetResetButtonScreenPosition();
			}
			else
			{
				// Hint prompts get a default 2 s timeout unless Begin already set one from
				// ForceTimeout.
				if (_timeout < 0)
				{
					_timeout = 2;
				}
				punchAmount = 0.6f;
				buttonTransform = levelScreen.GetHintButtonTransform();
				buttonPos = levelScreen.GetHintButtonScreenPosition();
			}

			if (buttonTransform != null && punchScale)
			{
				Transform img = buttonTransform.FindChild("Image");

				if(img != null)
				{
					// Killing earlier tweens stops a new punch from running alongside an older one
					// on the same image.
					img.DOKill();
					// Punch size is 0.4 for reset and 0.6 for hint, over 0.5 s with one vibration
					// and elasticity 0.5, after a 0.3 s delay.
					img.DOPunchScale(new Vector3(punchAmount, punchAmount, punchAmount), 0.5f, 1, 0.5f).SetDelay(0.3f);
				}
			}

			buttonPos = cam.ScreenToWorldPoint(buttonPos);
			Vector3 buttonPosInGame = transform.InverseTransformPoint(buttonPos);

            if (!PuzzleLayout.Wide())
            {
                transform.localPosition = new Vector3(buttonPosInGame.x, -708f, 0f);
                _arrow.position = new Vector3(transform.position.x, _arrow.position.y, _arrow.position.z);
            }
            else
            {
                _arrow.position = new Vector3(44.06f, buttonPos.y, _arrow.position.z);
                _arrow.localRotation = Quaternion.AngleAxis(90f, Vector3.back);
                _messageHolder.position = _arrow.position;

                // Shifts the holder left of the arrow by half its width.
                _messageHolder.localPosition -= new Vector3(_messageHolder.GetComponent<RectTransform>().sizeDelta.x * 0.5f, 0f, 0f);
            }
		}
    }
}
