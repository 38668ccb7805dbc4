using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The on-screen keyboard of one text field (on phones). The field opens it, reads back what was
/// typed through GetChanged and Text, and stops editing when GetEnded reports it closed. Only one
/// keyboard is open at a time.
/// </summary>
public class KeyboardController : MonoBehaviour
{
	private static readonly List<KeyboardController> _controllers = new List<KeyboardController>();

	private TouchScreenKeyboard _keyboard;
	private string _text = string.Empty;
	private int _max = -1;
	private bool _changed;
	private bool _ended;
	private int _changedFrame = -1;

	public string Text
	{
		get { return _text; }
	}

	public bool IsOpen
	{
		get { return _keyboard != null; }
	}

	/// <summary>
	/// Closes every open keyboard; their fields see them as ended.
	/// </summary>
	public static void CloseAll()
	{
		foreach (KeyboardController controller in new List<KeyboardController>(_controllers))
		{
			controller.Close();
		}
	}

	/// <summary>
	/// A max of zero or less means no limit.
	/// </summary>
	public void OpenKeyboard(TouchScreenKeyboardType type, bool secure, int max)
	{
		CloseAll();

		_max = max;
		_text = Limit(_text);
		_changed = false;
		_ended = false;
		_keyboard = TouchScreenKeyboard.Open(_text, type, false, false, secure, false, string.Empty, max > 0 ? max : 0);
	}

	public void SetText(string text)
	{
		_text = Limit(text);
		if (_keyboard != null)
		{
			_keyboard.text = _text;
		}
	}

	/// <summary>
	/// True once after the typed text changed.
	/// </summary>
	public bool GetChanged()
	{
		Poll();
		bool changed = _changed;
		_changed = false;
		return changed;
	}

	/// <summary>
	/// True once after the keyboard was finished, cancelled or closed; no sooner than the frame after
	/// the last change of text, so the field shows what was typed before it stops editing.
	/// </summary>
	public bool GetEnded()
	{
		Poll();
		if (_changedFrame == Time.frameCount)
		{
			return false;
		}
		bool ended = _ended;
		_ended = false;
		return ended;
	}

	public void Close()
	{
		Poll();
		if (_keyboard != null)
		{
			_keyboard.active = false;
			_keyboard = null;
			_ended = true;
		}
	}

	private void Poll()
	{
		if (_keyboard == null)
		{
			return;
		}

		string keyboardText = Limit(_keyboard.text);
		if (keyboardText != _text)
		{
			_text = keyboardText;
			_changed = true;
			_changedFrame = Time.frameCount;
		}

		if (!_keyboard.active || _keyboard.status != TouchScreenKeyboard.Status.Visible)
		{
			_keyboard = null;
			_ended = true;
		}
	}

	private string Limit(string text)
	{
		text = text ?? string.Empty;
		return _max > 0 && text.Length > _max ? text.Substring(0, _max) : text;
	}

	private void Update()
	{
		Poll();
	}

	private void OnEnable()
	{
		_controllers.Add(this);
	}

	private void OnDisable()
	{
		Close();
		_controllers.Remove(this);
	}
}
