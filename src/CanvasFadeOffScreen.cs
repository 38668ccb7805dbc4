/*
 * Fades a canvas group as its object moves horizontally away from the centre of the menu camera's
 * view. Start waits one frame, then finds the canvas group and camera. Update does nothing until
 * both are found.
 */
using UnityEngine;
using System.Collections;

public class CanvasFadeOffScreen : MonoBehaviour 
{
	private const float BORDER_PADDING = 10f;

	[SerializeField] private AnimationCurve _fadeCurve;

	private CanvasGroup _canvasGroup;
	private float _extent;
	private Camera _camera;

	public bool Log;

	private IEnumerator Start()
	{
		yield return new WaitForEndOfFrame();

		_canvasGroup = GetComponent< CanvasGroup >();
		
		AllRendering ar = FindObjectOfType<AllRendering>();
		_camera = ar == null ? null : ar.MenuCamera;

		_extent = 0.5f;
	}

	private void Update()
	{
		if(_canvasGroup == null || _camera == null)
			return;
		
		float distance = Mathf.Abs( _camera.WorldToViewportPoint( transform.position ).x - _extent );
		// The distance from the centre is scaled to 0 to 1 before the curve is applied. For
		// example, viewport x 0.75 gives 0.25 / 0.5 = 0.5.
		float fadeValue = _fadeCurve.Evaluate( Mathf.Clamp01(distance / _extent) );
		
		_canvasGroup.alpha = 1f - fadeValue;

		if(Log)
			Debug.Log(transform.position.x + ". fade: " + fadeValue);
	}
}
