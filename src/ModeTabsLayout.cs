/*
 * Sizes three tab rects to equal widths that share half the screen, with tab 2 at the offset
 * between the two layout tabs and tabs 1 and 3 one width plus spacing to either side. It runs
 * once, after the first frame ends.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ModeTabsLayout : MonoBehaviour
{
	[SerializeField]
	private HorizontalLayoutGroup _layout;
	[SerializeField]
	private Transform _layoutTab1;
	[SerializeField]
	private Transform _layoutTab2;
	[SerializeField]
	private RectTransform _tab1;
	[SerializeField]
	private RectTransform _tab2;
	[SerializeField]
	private RectTransform _tab3;

	/// <summary>
	/// Layout reads the layout tabs' positions only after the first frame has finished.
	/// </summary>
	private IEnumerator Start()
	{
		yield return new WaitForEndOfFrame();
		Layout();
	}

	private void Layout()
	{
		Vector3 left;
		Vector3 right;

		float halfScreen = AbstractScreen.SCREEN_WIDTH*0.5f;
		float maxSpace = halfScreen - _layout.padding.left - _layout.spacing/2;
		float maxWidth = maxSpace - _layout.spacing*2;

		// Example: with SCREEN_WIDTH 1000, left padding 20 and spacing 10, maxSpace is 475,
		// maxWidth 455 and width about 151.7, so the neighbours sit 161.7 away from tab 2.
		float width = maxWidth/3;
		Vector3 posDif = _layoutTab2.localPosition - _layoutTab1.localPosition;

		left = posDif - new Vector3(width + _layout.spacing, 0f, 0f);
		right = posDif + new Vector3(width + _layout.spacing, 0f, 0f);
		
		// All three tabs take the first layout tab's y.
		left.y = _layoutTab1.localPosition.y;
		posDif.y = left.y;
		right.y = left.y;
		
		_tab1.localPosition = left;
		_tab2.localPosition = posDif;
		_tab3.localPosition = right;

		_tab1.sizeDelta = new Vector2(width, _tab1.sizeDelta.y);
		_tab2.sizeDelta = new Vector2(width, _tab2.sizeDelta.y);
		_tab3.sizeDelta = new Vector2(width, _tab3.sizeDelta.y);
	}
}
