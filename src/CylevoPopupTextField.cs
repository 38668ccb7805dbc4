/*
 * Runs a hand-built single-line text field that handles keyboard, mouse and touch input and can
 * show either a TextMeshPro label or a legacy Text label. The label first shows DefaultText as a
 * placeholder, and String holds the typed value. A click or tap inside the rect calls
 * StartEditing, which takes focus from every other field. While the field has focus, Update adds
 * typed characters or mobile keyboard text to String, blinks the cursor and calls
 * RefreshTextContent. That method rebuilds the label text, masks passwords and fires OnChange.
 * When focus is lost, StopEditing puts the placeholder back if nothing was entered.
 */
using System;
using System.Text.RegularExpressions;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CylevoPopupTextField : MonoBehaviour
{
	private void Awake()
	{
		// Only one label is used: when the legacy Text label is assigned, the TextMeshPro
		// reference is dropped, so every later null check falls through to _textAlt.
		if (this._textAlt != null)
		{
			this._text = null;
		}
		this._rectTransform = base.GetComponent<RectTransform>();
		this.DefaultText = ((!(this._textAlt == null)) ? this._textAlt.text : this._text.text);
		this.String = this.DefaultText;
		// _editing is forced to true so that StopEditing does not return early, which applies the
		// deselected colour and clears the cursor at startup.
		this._editing = true;
		this.StopEditing();
		// The mobile keyboard wrapper exists only on Android and iOS; on other platforms _keyboard
		// stays null and Update reads Input.inputString instead.
		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
		{
			this._keyboard = base.gameObject.AddComponent<KeyboardController>();
		}
	}

	/// <summary>
	/// The max length is passed on only to the mobile keyboard, and only for plain Text fields;
	/// desktop typing is not limited by it.
	/// </summary>
	public void Init(int max = -1)
	{
		this._max = max;
	}

	public event CylevoPopupTextField.CylevoPopupTextFieldEvent OnChange;

	public string String { get; private set; }

	public string DefaultText { get; private set; }

	public void SetString(string value)
	{
		this.String = value;
		if (this._type == CylevoPopupTextField.TextFieldType.Email)
		{
			this.String = Regex.Replace(this.String, "[^a-zA-Z0-9_@.]", string.Empty);
		}
		this.RefreshTextContent();
	}

	private void StartEditing()
	{
		if (this._editing)
		{
			return;
		}
		// The placeholder is cleared only when the value still equals it, so text the user typed
		// earlier is kept when the field is focused again.
		if (this.String == this.DefaultText)
		{
			this.String = string.Empty;
			if (this._text != null)
			{
				this._text.text = string.Empty;
			}
			if (this._textAlt != null)
			{
				this._textAlt.text = string.Empty;
			}
		}
		// This field is not yet editing, so its own StopEditing returns at once; only the other
		// fields lose focus.
		foreach (CylevoPopupTextField field in UnityEngine.Object.FindObjectsOfType<CylevoPopupTextField>())
		{
			field.StopEditing();
		}
		this._cursorFlashCurrent = 0f;
		this._cursor = true;
		this._editing = true;
		this.RefreshTextContent();
		this._background.DOKill(false);
		this._background.DOColor(this._textBackgroundSelectedColor, 0.1f);
		if (this._keyboard != null)
		{
			if (this._type == CylevoPopupTextField.TextFieldType.Email)
			{
				this._keyboard.OpenKeyboard(TouchScreenKeyboardType.EmailAddress, false, -1);
			}
			else if (this._type == CylevoPopupTextField.TextFieldType.Password)
			{
				this._keyboard.OpenKeyboard(TouchScreenKeyboardType.Default, true, -1);
			}
			else
			{
				this._keyboard.OpenKeyboard(TouchScreenKeyboardType.Default, false, this._max);
			}
			this._keyboard.SetText(this.String);
		}
	}

	private void StopEditing()
	{
		if (!this._editing)
		{
			return;
		}
		this._editing = false;
		this._background.DOKill(false);
		this._background.DOColor(this._textBackgroundDeselectedColor, 0.1f);
		// After a refresh, an empty value shows as "|" or as two spaces, depending on the cursor,
		// so these checks detect "nothing typed" and put the placeholder back.
		if (this._text != null && (this._text.text == string.Empty || this._text.text == "|" || (this._text.text.Length > 0 && this._text.text[0] == ' ')))
		{
			this.String = this.DefaultText;
			this._text.text = this.DefaultText;
		}
		if (this._textAlt != null && (this._textAlt.text == string.Empty || this._textAlt.text == "|" || (this._textAlt.text.Length > 0 && this._textAlt.text[0] == ' ')))
		{
			this.String = this.DefaultText;
			this._textAlt.text = this.DefaultText;
		}
		if (this._cursor)
		{
			this._cursor = false;
			this.RefreshTextContent();
		}
	}

	private void Update()
	{
		// After each typed character the last character stays readable until _passwordShowCurrent
		// reaches _passwordShowTime (0.6 s); the refresh at that moment hides it.
		if (this._type == CylevoPopupTextField.TextFieldType.Password && this._passwordShowCurrent < this._passwordShowTime)
		{
			this._passwordShowCurrent += Time.deltaTime;
			if (this._passwordShowCurrent >= this._passwordShowTime)
			{
				this.RefreshTextContent();
			}
		}
		if (!this.InputEnabled)
		{
			this._editing = false;
		}
		if (this._editing)
		{
			bool needsRefresh = false;
			this._cursorFlashCurrent += Time.deltaTime;
			// One blink cycle lasts 2 × 0.6 = 1.2 s: the cursor shows for the first 0.6 s and
			// hides for the rest. For example, 1.3 s wraps to 0.1 s, which shows the cursor.
			while (this._cursorFlashCurrent > this._cursorFlashTime * 2f)
			{
				this._cursorFlashCurrent -= this._cursorFlashTime * 2f;
			}
			if (this._cursor && this._cursorFlashCurrent > this._cursorFlashTime)
			{
				this._cursor = false;
				needsRefresh = true;
			}
			else if (!this._cursor && this._cursorFlashCurrent < this._cursorFlashTime)
			{
				this._cursor = true;
				needsRefresh = true;
			}
			// Android takes text only from the keyboard wrapper; on iOS both the wrapper and
			// Input.inputString are read in the same frame.
			if (Application.platform != RuntimePlatform.Android)
			{
				string inputString = Input.inputString;
				if (inputString != null && inputString.Length > 0)
				{
					foreach (char c in inputString)
					{
						if (c == '\b')
						{
							// Backspace on an empty string is clamped to length 0 rather than
							// throwing.
							this.String = this.String.Substring(0, Mathf.Max(0, this.String.Length - 1));
						}
						else if (!char.IsControl(c))
						{
							this.String += c;
						}
					}
					needsRefresh = true;
					// Resetting the blink timer keeps the cursor visible right after each
					// keystroke.
					this._cursorFlashCurrent = 0f;
					if (this._type == CylevoPopupTextField.TextFieldType.Password)
					{
						this._passwordShowCurrent = 0f;
					}
				}
				if (Input.GetKeyDown(KeyCode.Backspace))
				{
					// Input.inputString carries '\b' for Backspace, and each one already removed a
					// character above.
					if (this._type == CylevoPopupTextField.TextFieldType.Password)
					{
						// Setting the timer to its end hides the last character at once after a
						// deletion, so it is not shown for another 0.6 s.
						this._passwordShowCurrent = this._passwordShowTime;
					}
					needsRefresh = true;
					this._cursorFlashCurrent = 0f;
				}
			}
			if (this._keyboard != null)
			{
				if (this._keyboard.GetChanged())
				{
					this.String = this._keyboard.Text;
					needsRefresh = true;
					this._cursorFlashCurrent = 0f;
					if (this._type == CylevoPopupTextField.TextFieldType.Password)
					{
						this._passwordShowCurrent = 0f;
					}
				}
				if (this._keyboard.GetEnded())
				{
					this.StopEditing();
				}
			}
			if (needsRefresh)
			{
				if (this.String != null && this.String.Length > 0)
				{
					if (this._type == CylevoPopupTextField.TextFieldType.Email)
					{
						this.String = Regex.Replace(this.String, "[^a-zA-Z0-9_@.]", string.Empty);
					}
				}
				this.RefreshTextContent();
			}
		}
		else if (this.InputEnabled && Input.GetMouseButtonDown(0))
		{
			// The hit test converts the screen point to world space and then to this transform's
			// local space, so it only works with a camera that renders this canvas.
			Camera camera = this.GetCamera();
			if (camera != null)
			{
				Vector3 worldPoint = camera.ScreenToWorldPoint(Input.mousePosition);
				Vector3 localPoint = base.transform.InverseTransformPoint(worldPoint);
				if (this._rectTransform.rect.Contains(new Vector2(localPoint.x, localPoint.y)))
				{
					this.StartEditing();
				}
			}
		}
		else if (this.InputEnabled && Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended)
		{
			Camera camera = this.GetCamera();
			if (camera != null)
			{
				Vector3 worldPoint = camera.ScreenToWorldPoint(Input.GetTouch(0).position);
				Vector3 localPoint = base.transform.InverseTransformPoint(worldPoint);
				if (this._rectTransform.rect.Contains(new Vector2(localPoint.x, localPoint.y)))
				{
					this.StartEditing();
				}
			}
		}
	}

	private Camera GetCamera()
	{
		// The camera is looked up once and cached; IsOnOverlay chooses between the overlay camera
		// and the menu camera.
		if (this._camera == null)
		{
			if (this.IsOnOverlay)
			{
				this._camera = SingletonPrefab<OverlayManager>.GetInstance().OverlayCamera;
			}
			else
			{
				this._camera = UnityEngine.Object.FindObjectOfType<AllRendering>().MenuCamera;
			}
		}
		return this._camera;
	}

	private void RefreshTextContent()
	{
		if (this.OnChange != null)
		{
			this.OnChange();
		}
		string displayText = this.String;
		if (displayText == null)
		{
			displayText = string.Empty;
		}
		// Masking applies only while the label shows something other than the placeholder, so an
		// empty password field still shows its placeholder text.
		if (this._type == CylevoPopupTextField.TextFieldType.Password && ((this._text != null && this._text.text != this.DefaultText) || (this._textAlt != null && this._textAlt.text != this.DefaultText)))
		{
			// Example: "abc" typed within 0.6 s gives "c" with two masks, so "**c"; later it gives
			// "***".
			int maskedCount = displayText.Length;
			if (this._passwordShowCurrent < this._passwordShowTime && displayText != null && displayText.Length > 0)
			{
				displayText = displayText.Substring(displayText.Length - 1);
				maskedCount--;
			}
			else
			{
				displayText = string.Empty;
			}
			while (maskedCount-- > 0)
			{
				displayText = "*" + displayText;
			}
		}
		if (this._cursor)
		{
			displayText += "|";
		}
		else
		{
			// Two spaces take the place of the cursor so that the text width stays about the same
			// while the cursor blinks.
			displayText += "  ";
		}
		if (this._text != null)
		{
			this._text.text = displayText;
		}
		if (this._textAlt != null)
		{
			this._textAlt.text = displayText;
		}
	}

	[Header("References")]
	[SerializeField]
	private TMPro.TextMeshProUGUI _text;

	[SerializeField]
	private Text _textAlt;

	[SerializeField]
	private Image _background;

	[SerializeField]
	private CylevoPopupTextField.TextFieldType _type;

	[SerializeField]
	private Color _textBackgroundSelectedColor;

	[SerializeField]
	private Color _textBackgroundDeselectedColor;

	private float _cursorFlashTime = 0.6f;

	private RectTransform _rectTransform;

	private bool _editing;

	private float _cursorFlashCurrent;

	private bool _cursor;

	private float _passwordShowTime = 0.6f;

	private float _passwordShowCurrent;

	private KeyboardController _keyboard;

	private Camera _camera;

	public bool IsOnOverlay = true;

	public bool InputEnabled = true;

	private int _max;

	public enum TextFieldType
	{
		Text,
		Password,
		Email
	}

	public delegate void CylevoPopupTextFieldEvent();
}
