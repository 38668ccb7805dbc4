/*
 * On wake, sets local X to the phone or wide value by layout, keeping Y and Z.
 */
using UnityEngine;

public class DeviceBasedPosition : MonoBehaviour
{
    [SerializeField]
    private float _phoneX;
    [SerializeField]
    private float _wideX;

    void Awake()
    {		
		transform.localPosition = new Vector3(PuzzleLayout.Wide() ? _wideX : _phoneX, transform.localPosition.y, transform.localPosition.z);
    }
}
