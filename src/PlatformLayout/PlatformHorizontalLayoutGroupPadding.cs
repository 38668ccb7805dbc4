/*
 * On Awake, on an iPhone X with _platform set to iPhoneX, overwrites all four paddings of this
 * object's HorizontalLayoutGroup with the serialized values.
 */
using UnityEngine;
using UnityEngine.UI;
namespace PlatformLayout
{
	public class PlatformHorizontalLayoutGroupPadding : MonoBehaviour
	{
		[SerializeField]
		private Platform _platform;
		[SerializeField]
		private int _top;
		[SerializeField]
		private int _bottom;
		[SerializeField]
		private int _left;
		[SerializeField]
		private int _right;
		private void Awake()
		{
			if (this._platform == Platform.iPhoneX && LayoutHelper.IsIphoneX())
			{
				HorizontalLayoutGroup layoutGroup = base.GetComponent<HorizontalLayoutGroup>();
				if (layoutGroup != null)
				{
					// All four sides are written, so a side left at 0 in the Inspector clears any
					// padding set on the group.
					layoutGroup.padding.top = this._top;
					layoutGroup.padding.bottom = this._bottom;
					layoutGroup.padding.left = this._left;
					layoutGroup.padding.right = this._right;
				}
			}
		}
	}
}
