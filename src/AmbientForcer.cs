using UnityEngine;

/// <summary>
/// Forces the scene's ambient lighting to the given colour and intensity: applied when asked and
/// again whenever the object is enabled, so a scene's own lighting settings cannot override it.
/// </summary>
public class AmbientForcer : MonoBehaviour
{
	public Color AmbientLight = Color.white;
	public float AmbientIntensity = 1f;

	private bool _applied;

	void OnEnable()
	{
		// The first enable comes from AddComponent, before the caller has set the values; only
		// later enables re-apply them.
		if (_applied)
		{
			Apply();
		}
	}

	public void Apply()
	{
		_applied = true;
		RenderSettings.ambientLight = AmbientLight;
		RenderSettings.ambientIntensity = AmbientIntensity;
	}
}
