/*
 * Sets the Canvas on this object to render with a camera found by GameObject name, trying a
 * primary name and then a fallback. It also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AttachCamera : MonoBehaviour
{
	[SerializeField]
	private string _cameraName = "UICamera";

    [SerializeField]
    private string _altCameraName = "OverlayCamera";

	private void Awake()
	{
		Camera camera = null;
		GameObject cameraObject = GameObject.Find(_cameraName);
		camera = cameraObject != null ? cameraObject.GetComponent<Camera>() : null;
        // The fallback name is tried only when the first object is missing or has no Camera.
        if (camera == null)
        {
            cameraObject = GameObject.Find(_altCameraName);
            camera = cameraObject != null ? cameraObject.GetComponent<Camera>() : null;
        }
        // If neither name yields a camera, the Canvas keeps whatever worldCamera it already had.
        if (camera != null)
		{
			GetComponent<Canvas>().worldCamera = camera;
		}
	}

	public void ForceAttach(string cameraName)
	{
		// Only the given name is tried, with no fallback.
		Camera camera = GameObject.Find(cameraName).GetComponent<Camera>();
		if (camera != null)
		{
			GetComponent<Canvas>().worldCamera = camera;
		}
	}
}
