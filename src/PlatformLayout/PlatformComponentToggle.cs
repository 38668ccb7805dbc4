/*
 * On Awake, sets the assigned Renderer's enabled flag to _enable when _platform is iPhoneX and
 * LayoutHelper reports an iPhone X; otherwise leaves it untouched.
 */
using UnityEngine;
namespace PlatformLayout
{
	public class PlatformComponentToggle : MonoBehaviour
	{
		[SerializeField]
		private Platform _platform;
		[SerializeField]
		private Renderer _component;
		[SerializeField]
		private bool _enable;
		private void Awake()
		{
			if (this._platform == Platform.iPhoneX && LayoutHelper.IsIphoneX())
			{
				this._component.enabled = this._enable;
			}
		}
	}
}
