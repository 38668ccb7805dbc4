/*
 * On Awake, on an iPhone X with _platform set to iPhoneX, moves this transform to _positionToSet
 * in local space.
 */
using UnityEngine;
namespace PlatformLayout
{
	public class PlatformPosition : MonoBehaviour
	{
		[SerializeField]
		private Platform _platform;
		[SerializeField]
		private bool _heightOnly;
		[SerializeField]
		private Vector3 _positionToSet = Vector3.zero;
		private void Awake()
		{
			if (this._platform == Platform.iPhoneX && LayoutHelper.IsIphoneX())
			{
				// With _heightOnly, x and z keep their current values and only y is replaced; for
				// example (10,5,2) and a target of (0,40,0) gives (10,40,2).
				base.transform.localPosition = new Vector3((!this._heightOnly) ? this._positionToSet.x : base.transform.localPosition.x, this._positionToSet.y, (!this._heightOnly) ? this._positionToSet.z : base.transform.localPosition.z);
			}
		}
	}
}
