/*
 * On Awake, on an iPhone X with _platform set to iPhoneX, deactivates this GameObject if _disable
 * is true, otherwise activates it.
 */
using UnityEngine;
namespace PlatformLayout
{
	public class PlatformDisable : MonoBehaviour
	{
		[SerializeField]
		private Platform _platform;
		[SerializeField]
		private bool _disable;
		private void Awake()
		{
			if (this._platform == Platform.iPhoneX && LayoutHelper.IsIphoneX())
			{
				base.gameObject.SetActive(!this._disable);
			}
		}
	}
}
