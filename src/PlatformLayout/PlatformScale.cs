/*
 * On Awake, on an iPhone X with _platform set to iPhoneX, replaces this transform's local scale
 * with _scaleToSet.
 */
using UnityEngine;
using UnityEngine.UI;
namespace PlatformLayout
{
	public class PlatformScale : MonoBehaviour
	{
		[SerializeField]
		private Platform _platform;
		[SerializeField]
		private Vector3 _scaleToSet = Vector3.one;
		private void Awake()
		{
			if (this._platform == Platform.iPhoneX && LayoutHelper.IsIphoneX())
			{
				base.transform.localScale = this._scaleToSet;
			}
		}
	}
}
