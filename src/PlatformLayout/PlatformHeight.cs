/*
 * On Awake, on an iPhone X with _platform set to iPhoneX, replaces this RectTransform's height
 * with _height and keeps its width.
 */
using UnityEngine;
namespace PlatformLayout
{
	public class PlatformHeight : MonoBehaviour
	{
		[SerializeField]
		private Platform _platform;
		[SerializeField]
		private float _height;
		private void Awake()
		{
			if (this._platform == Platform.iPhoneX && LayoutHelper.IsIphoneX())
			{
				RectTransform rectTransform = base.GetComponent<RectTransform>();
				// Without a RectTransform the component does nothing.
				if (rectTransform != null)
				{
					rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, this._height);
				}
			}
		}
	}
}
