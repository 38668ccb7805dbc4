using UnityEngine;

/// <summary>
/// Keeps a popup's field in view above the on-screen keyboard: while a field of the popup is being
/// typed into, the popup is raised just enough for the field to clear the keyboard, and it goes
/// back down when the keyboard closes. The popup's Update drives it.
/// </summary>
public class KeyboardHolder
{
	/// <summary>
	/// Gap left between the field and the keyboard, as a share of the screen height.
	/// </summary>
	private const float MARGIN = 0.04f;

	private Transform _holder;
	private RectTransform[] _fields;
	private Vector3 _restPosition;
	private bool _raised;

	public void Init(Transform holder, RectTransform[] fields)
	{
		_holder = holder;
		_fields = fields ?? new RectTransform[0];
		_raised = false;
	}

	public void Update()
	{
		if (_holder == null)
		{
			return;
		}

		RectTransform field = EditingField();
		Camera camera = field != null && TouchScreenKeyboard.visible ? SingletonPrefab<OverlayManager>.Instance.OverlayCamera : null;
		if (camera == null)
		{
			if (_raised)
			{
				_raised = false;
				_holder.localPosition = _restPosition;
			}
			return;
		}

		if (!_raised)
		{
			_raised = true;
			_restPosition = _holder.localPosition;
		}

		// How far (in pixels) the field's bottom edge sits below the keyboard's top.
		Rect rect = field.rect;
		Vector3 bottom = camera.WorldToScreenPoint(field.TransformPoint(new Vector3(rect.center.x, rect.yMin, 0f)));
		if (bottom.z <= 0f || float.IsNaN(bottom.y) || float.IsInfinity(bottom.y))
		{
			// Not in front of the camera: nothing to measure against.
			return;
		}
		float keyboardTop = TouchScreenKeyboard.area.height + MARGIN * Screen.height;
		float pixels = keyboardTop - bottom.y;

		Vector3 worldPerPixel = camera.ScreenToWorldPoint(new Vector3(bottom.x, bottom.y + 1f, bottom.z)) - camera.ScreenToWorldPoint(bottom);
		Vector3 shift = worldPerPixel * pixels;
		if (_holder.parent != null)
		{
			shift = _holder.parent.InverseTransformVector(shift);
		}

		Vector3 position = _holder.localPosition;
		position.y = Mathf.Max(_restPosition.y, position.y + shift.y);
		_holder.localPosition = position;
	}

	private RectTransform EditingField()
	{
		foreach (RectTransform field in _fields)
		{
			if (field == null)
			{
				continue;
			}
			KeyboardController keyboard = field.GetComponent<KeyboardController>();
			if (keyboard != null && keyboard.IsOpen)
			{
				return field;
			}
		}
		return null;
	}
}
