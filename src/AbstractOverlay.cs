/*
 * Contract for overlays that start from an OverlayInfo and dismiss with an animation.
 */
using UnityEngine;

public abstract class AbstractOverlay : MonoBehaviour
{
    public string SpecificDismissOnly;
	public abstract void Begin( OverlayInfo info, PopupAnim anim = PopupAnim.Fade );
	public abstract void Dismiss( PopupAnim anim = PopupAnim.Fade );
}
