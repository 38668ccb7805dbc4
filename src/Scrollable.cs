/*
 * Tracks one transform's x position for drag scrolling. A touch start fixes TouchStartPos, and
 * drag offsets are then applied from it, optionally clamped. StartPos is the anchor that
 * ResetPosition returns to.
 */
using UnityEngine;
using DG.Tweening;

public class Scrollable
{
	public Transform Scroller;
	public float CurrentPos;
	public float StartPos;
	public float TouchStartPos;

	public Scrollable(Transform scroller)
	{
		Scroller = scroller;
		var v = scroller.localPosition;
		CurrentPos = v.x;
		StartPos = v.x;
	}

	public void SetAnchor()
	{
		var v = Scroller.localPosition;
		CurrentPos = v.x;
		StartPos = v.x;
	}

	public void SetStartPos()
	{
		TouchStartPos = Scroller.localPosition.x;
	}

	/// <summary>
	/// Moves left by diff times gap from the touch start; with TouchStartPos 0, diff 1.5 and gap
	/// 200, x becomes -300. z is always set to 0.
	/// </summary>
	public void SetOffsetPosition(float diff, float gap)
	{
		Scroller.localPosition = new Vector3(TouchStartPos - diff * gap, Scroller.localPosition.y, 0);
	}

	public void SetOffsetPositionClamp(float diff, float gap, float clampMin, float clampMax)
	{
		var v = new Vector3(TouchStartPos - diff * gap, Scroller.localPosition.y, 0);
		Scroller.localPosition = new Vector3(Mathf.Clamp(v.x, clampMin, clampMax), v.y, v.z);
	}

    /// <summary>
    /// Moves relative to the current position rather than the touch start, and keeps z unchanged.
    /// </summary>
    public void AddPositionClamp(float x, float clampMin, float clampMax)
    {
        Scroller.localPosition = new Vector3(Mathf.Clamp(Scroller.localPosition.x + x, clampMin, clampMax), Scroller.localPosition.y, Scroller.localPosition.z);
    }

	public void ResetPosition()
	{
		if (Scroller != null)
		{
			// Stops any running DOTween move so that it cannot overwrite the reset position.
			Scroller.DOKill();
			Scroller.localPosition = new Vector3(StartPos, Scroller.localPosition.y, 0);
		}

		CurrentPos = StartPos;
	}
}
