/*
 * A popup button that labels itself, stores the index it reports when clicked, and uses a camera
 * to test whether the pointer lies inside its rect.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace LandeTor
{

public class KamiPopupGenericButton : KamiRectButton
{
	public void Init(string text, int index, float fontScale = 1.0f)
	{
		_index = index;

		TextMeshProUGUI label = GetComponentInChildren<TextMeshProUGUI>();
		if (label != null)
		{
			label.text = text;
			// fontScale multiplies the prefab's font size, so 36 at 0.5 becomes 18.
			label.fontSize = label.fontSize * fontScale;
		}

		gameObject.name = "Button " + text;
	}

	public void Init(string text, int index, Camera camera)
	{
		Init(text, index);

		// Setting the camera here means GetCamera never needs its fallback lookup.
		_camera = camera;
	}

	/// <summary>
	/// Without a camera, this falls back to the world camera of the canvas holding the first child
	/// Image and caches it. It returns null when none is found.
	/// </summary>
	protected override Camera GetCamera()
	{
		if (_camera == null)
		{
			Image i = transform.GetComponentInChildren<Image>();
			if (i != null)
			{
				Canvas c = i.canvas;
				if (c != null)
				{
					_camera = c.worldCamera;
				}
			}
		}
		return _camera;
	}

	/// <summary>
	/// The mouse position is taken to world space and then into the rect's local space, and counts
	/// as a hit only inside the rect. With no camera there is never a hit.
	/// </summary>
	protected override bool OnButton()
	{
		Camera touchCamera = GetCamera();
		if (touchCamera != null)
		{
			Vector3 a = touchCamera.ScreenToWorldPoint(Input.mousePosition);
			Vector3 b = _rectTransform.InverseTransformPoint(a);
			if (_rectTransform.rect.Contains(new Vector2(b.x, b.y)))
			{
				return true;
			}
		}
		return false;
	}

}
}
