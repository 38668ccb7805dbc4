/*
 * On wake, picks a Y position and a height for the RectTransform from the phone or wide values by
 * layout, leaving X, Z and width unchanged.
 */
using UnityEngine;

public class DeviceBasedSize : MonoBehaviour
{
    [SerializeField]
    private float _phonePositionY;
    [SerializeField]
    private float _widePositionY;
    [SerializeField]
    private float _phoneHeight = 2048;
    [SerializeField]
    private float _wideHeight = 2048;
    
	void Awake()
    {		        
        // Needs a RectTransform on the same object, or the lines below throw.
        RectTransform rect = GetComponent<RectTransform>();
        rect.localPosition = new Vector3(rect.localPosition.x, PuzzleLayout.Wide() ? _widePositionY : _phonePositionY, rect.localPosition.z);
		rect.sizeDelta = new Vector2(rect.sizeDelta.x, PuzzleLayout.Wide() ? _wideHeight : _phoneHeight);
    }

}
