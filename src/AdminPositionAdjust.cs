/*
 * On wake, and only in admin mode, moves the object to a configured local position.
 */
using UnityEngine;

public class AdminPositionAdjust : MonoBehaviour 
{
	[SerializeField]
	private Vector3 _position;

	void Awake()
	{
		if (AdminSettings.IsAdmin)
		{
			transform.localPosition = _position;
		}
	}
}
