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
				RectTransform component = base.GetComponent<RectTransform>();
				// Without a RectTransform the component does nothing; width is always kept.
				if (component != null)
				{
					component.sizeDelta = new Vector2(component.sizeDelta.x, this._height);
				}
			}
		}
	}
}
