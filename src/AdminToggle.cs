/*
 * On wake, keeps the object active only when admin mode is on and the flag is set.
 */
using UnityEngine;

public class AdminToggle : MonoBehaviour 
{
	[SerializeField]
	private bool _enableIfAdmin;

	void Awake()
	{
		gameObject.SetActive(AdminSettings.IsAdmin && _enableIfAdmin);
	}
}
