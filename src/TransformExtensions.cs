using UnityEngine;

/// <summary>
/// Helpers on transforms. Reset puts an object back at its parent's origin, unrotated and at unit
/// scale; a RectTransform keeps its size.
/// </summary>
public static class TransformExtensions
{
	public static void Reset(this Transform transform)
	{
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
	}
}
