/*
 * Shows the in-level hint popup. On Begin it fetches the scene's HintManager, labels and shows the
 * button layouts from the credit count and number of hints used, sizes the panel, and dims the
 * new-hint buttons when no more hints can be given. Every button reports an index to one shared
 * ButtonPressed handler, which routes to the matching action. Each action ends by dismissing the
 * current overlay through OverlayManager, and the get-more path first queues the purchasing popup.
 * The deactivation flags are set before the popup opens and checked by the handlers, so a dimmed
 * button does nothing when pressed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LandeTor
{
    public class HintsPopupOld : AbstractPopup
    {
        /// <summary>
        /// All six buttons are subscribed to ButtonPressed in OnEnable, and InitButtons sets the
        /// index each one reports.
        /// </summary>
        [SerializeField] private KamiPopupGenericButton _previousHintsButton;                               //The previous hnits button
		[SerializeField] private KamiPopupGenericButton _newHintButton;                                     //The new hint button
        [SerializeField] private KamiPopupGenericButton _newFirstHintButton;                                //The first new hint button
		[SerializeField] private KamiPopupGenericButton _getMoreCreditsButton;                              //The get more credits button
        [SerializeField] private KamiPopupGenericButton _cancelButton;                                      //The cancel button
        [SerializeField] private KamiPopupGenericButton _cancelButtonInfinite;                              //The infinite hint credits cancel button

        [SerializeField] private TextMeshProUGUI _creditsText;                                              //The text to show hint credits
        
        [SerializeField] private GameObject _upperButtonsLayout;                                            //The upper buttons layout object
        [SerializeField] private GameObject _upperButtonsLayoutNoHints;                                     //The upper buttons layout with no new hints object
        [SerializeField] private GameObject _lowerButtonsLayout;                                            //The lower buttons layout layout object
        [SerializeField] private GameObject _lowerButtonsLayoutInfinite;                                    //The lower buttons infinite credit layout object

        /// <summary>
        /// Every canvas here is dimmed or restored together, so each new-hint style button must be
        /// listed here to follow the deactivated state.
        /// </summary>
        [SerializeField] private CanvasGroup[] _newHintsButtonCanvases;                                     //The canvases of new hint related buttons
        [SerializeField] private CanvasGroup _showHintsButtonCanvas;                                        //The show hints button canvas

        /// <summary>
        /// Found and initialised in Begin. InitButtons, SetHeight, SetCreditsText and the
        /// deactivation checks all read it, so none of them may run before Begin.
        /// </summary>
        private HintManager _hintManager;
        /// <summary>
        /// When true, NewHintButtonPressed returns without acting. It is set from the HintManager
        /// counts in CheckForPossibleHintsToDeactivate.
        /// </summary>
        private bool _newHintsDeactivated;
        private bool _showHintsDeactivated;                                                                 //Can not show hints due to already completing the level

        private const float POPUP_START_HEIGHT = -200f;
        private const float ANIMATE_SPEED = 0.35f;                                                          //Speed of popup animations
        private const float FADE_SPEED = 0.2f;                                                              //Speed of popup animations fading
        /// <summary>
        /// Alpha given to dimmed button canvases; restored buttons go back to 1.
        /// </summary>
        private const float DEACTIVATED_ALPHA = 0.1f;
        /// <summary>
        /// SetHeight picks one of these four heights from whether hints are available and whether
        /// credits are infinite.
        /// </summary>
        private const float NO_HINTS_NORMAL_CREDITS_HEIGHT = 775f;                                          //Height of popup with no hints out in normal credit mode          
        private const float NO_HINTS_INFINITE_CREDITS_HEIGHT = 715f;                                        //Height of popup with no hints out in infinite credit mode  
        private const float HINTS_NORMAL_CREDITS_HEIGHT = 933f;                                             //Height of popup with hints out in normal credit mode
        private const float HINTS_INFINITE_CREDITS_HEIGHT = 841f;                                           //Height of popup with hints out in infinite credit mode

        public override void Begin(OverlayInfo info, PopupAnim anim = PopupAnim.Fade)
        {
            // Order matters here: the hint manager must be found and initialised before
            // InitButtons and SetHeight read credits and hint counts, and the deactivation check
            // runs before base.Begin shows the popup.
            _canvasGroup = GetComponent<CanvasGroup>();
            _hintManager = FindObjectOfType<HintManager>();
            _hintManager.Init();

            InitButtons();
            SetHeight();

            CheckForPossibleHintsToDeactivate();
            base.Begin(info, anim);
        }
        
        public override void Dismiss(PopupAnim anim = PopupAnim.Fade)
        {
            base.Dismiss(anim);
        }

        //-------------BUTTON HANDLES-------------
        private void ButtonPressed(int index)
        {
            // Index 0 is the show-previous button and 1 is shared by both new-hint buttons. Index
            // 2 is get-more and 3 is shared by both cancel buttons. Any other index does nothing.
            if(index == 0)
            {
                PreviousHintButtonPressed();
            }
            else if(index == 1)
            {
                NewHintButtonPressed();
            }
            else if(index == 2)
            {
				GetMoreCreditsButtonPressed();
            }
            else if(index == 3)
            {
                CancelButtonPressed();
            }
        }

        private void PreviousHintButtonPressed()
        {
            // A press while dimmed is ignored; otherwise the popup just closes.
            if (_showHintsDeactivated)
                return;
            
            CancelButtonPressed();
        }

        private void NewHintButtonPressed()
        {
           if (_newHintsDeactivated)
                return;
            
            // Rechecks the counts, dimming the buttons if the limit has been reached, before
            // closing.
            CheckForPossibleHintsToDeactivate();
            CancelButtonPressed();
        }

		private void GetMoreCreditsButtonPressed()
		{
            // The purchasing popup is queued before this one is dismissed, with an empty SObject
            // so it opens with its default launch data.
            SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("HintsPurchasingPopup", new SObject()), new PopupSettings(PopupAnim.VerticalMoveFade));
            SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay();
		}

        private void CancelButtonPressed()
        {
            SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay();
        }
        //-------------BUTTON HANDLES-------------

        private void DeactivateShowHintsButton()
        {
            _showHintsDeactivated = true;
            _showHintsButtonCanvas.alpha = DEACTIVATED_ALPHA;
        }

        private void DeactivateNewHintsButton()
        {
            _newHintsDeactivated = true;
            // Dims every canvas in the array while the flag blocks NewHintButtonPressed.
            for(int i = 0; i < _newHintsButtonCanvases.Length; i++)
                _newHintsButtonCanvases[i].alpha = DEACTIVATED_ALPHA;
        }

        private void ActiveNewHintsButton()
        {
            _newHintsDeactivated = false;
            for(int i = 0; i < _newHintsButtonCanvases.Length; i++)
                _newHintsButtonCanvases[i].alpha = 1f;
        }

        private void InitButtons()
        {
			int currentCredits = _hintManager.GetCredits();
			int numHintsUsed = _hintManager.GetNumHintsUsed();
			// A credit count of -1 stands for infinite credits and selects the infinite lower
			// layout and its cancel button.
			bool infCredits = currentCredits == -1;

            SetCreditsText();
            // For example, with 3 hints used the label reads SHOW FIRST 3 HINTS. The button is
            // hidden when no hints have been used.
            _previousHintsButton.Init(string.Format("SHOW FIRST {0} HINTS", numHintsUsed), 0);
            _newFirstHintButton.Init(string.Format("NEW HINT ({0} CREDIT)", MainConfig.HINT_COST_IN_CREDITS), 1);
            _newHintButton.Init(string.Format("NEXT HINT ({0} CREDIT)", MainConfig.HINT_COST_IN_CREDITS), 1);
            _previousHintsButton.gameObject.SetActive(numHintsUsed > 0);
            _getMoreCreditsButton.Init("GET MORE", 2);
            // Exactly one of the two upper layouts is shown: the one holding the previous-hints
            // button when hints were used, otherwise the no-hints layout.
            _upperButtonsLayout.SetActive(numHintsUsed > 0);
            _upperButtonsLayoutNoHints.SetActive(numHintsUsed == 0);
            _lowerButtonsLayout.SetActive(!infCredits);
            _lowerButtonsLayoutInfinite.SetActive(infCredits);
            if (infCredits)
            {
                _cancelButtonInfinite.Init("CANCEL", 3);
            }
            else
            {
                _cancelButton.Init("CANCEL", 3);
            }
        }

        private void SetCreditsText()
        {
			int currentCredits = _hintManager.GetCredits();
            string strCredits = currentCredits.ToString();
            // The number comes from GetCredits, but a Credits value of -1 replaces it with
            // Infinite.
            if (_hintManager.Credits == -1)
            {
                strCredits = "Infinite";
            }
            _creditsText.text = string.Format("Hint credits: {0}", strCredits);
        }

        private void CheckForPossibleHintsToDeactivate()
        {
            // True once HintsAvailable has reached HintsPossible, for example 5 of 5. When false,
            // the alpha is left as it was, so nothing is restored here.
            _newHintsDeactivated = _hintManager.HintsAvailable >= _hintManager.HintsPossible;
            if (_newHintsDeactivated)
                DeactivateNewHintsButton();
        }

        //Popup could generate when level complete was being processed, and in that case the hint buttons are deactivated
        private void CheckIfCompleteToDeactivate()
        {
            // Guards against a missing hint manager. While the level is completing, both button
            // groups are dimmed and blocked.
            if (_hintManager != null && _hintManager.LevelCompleting())
            {
                DeactivateNewHintsButton();
                DeactivateShowHintsButton();
            }
        }

        private void SetHeight()
        {
            RectTransform rt = GetComponent<RectTransform>();
			bool infCredits = _hintManager.Credits == -1;

            // Starts from the current height, but every branch below replaces it.
            float height = rt.sizeDelta.y;
            // Example: hints available with credits of -1 gives 841, and no hints with normal
            // credits gives 775. Only the height changes; the width is kept.
            if (_hintManager.HintsAvailable > 0)
            {
                if (infCredits)
                {
                    height = HINTS_INFINITE_CREDITS_HEIGHT;
                }
                else
                {
                    height = HINTS_NORMAL_CREDITS_HEIGHT;
                }
            }
            else
            {
                if (infCredits)
                {
                    height = NO_HINTS_INFINITE_CREDITS_HEIGHT;
                }
                else
                {
                    height = NO_HINTS_NORMAL_CREDITS_HEIGHT;
                }
            }
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, height);

        }

        private void OnEnable()
        {
            // Subscribed on enable and removed on disable so a disabled popup gets no clicks.
            // Removing a new delegate of the same method works because delegates compare by target
            // and method.
            _previousHintsButton.OnClick += new KamiRectButton.KamiButtonEvent(ButtonPressed);
			_newHintButton.OnClick += new KamiRectButton.KamiButtonEvent(ButtonPressed);
            _newFirstHintButton.OnClick += new KamiRectButton.KamiButtonEvent(ButtonPressed);
			_getMoreCreditsButton.OnClick += new KamiRectButton.KamiButtonEvent(ButtonPressed);
            _cancelButtonInfinite.OnClick += new KamiRectButton.KamiButtonEvent(ButtonPressed);
			_cancelButton.OnClick += new KamiRectButton.KamiButtonEvent(ButtonPressed);
        }

        private void OnDisable()
        {
			_previousHintsButton.OnClick -= new KamiRectButton.KamiButtonEvent(ButtonPressed);
			_newHintButton.OnClick -= new KamiRectButton.KamiButtonEvent(ButtonPressed);
			_newFirstHintButton.OnClick -= new KamiRectButton.KamiButtonEvent(ButtonPressed);
			_getMoreCreditsButton.OnClick -= new KamiRectButton.KamiButtonEvent(ButtonPressed);
			_cancelButtonInfinite.OnClick -= new KamiRectButton.KamiButtonEvent(ButtonPressed);
			_cancelButton.OnClick -= new KamiRectButton.KamiButtonEvent(ButtonPressed);
        }
    }
}
