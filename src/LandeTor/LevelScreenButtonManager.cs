/*
 * Holds two LevelScreenItems sets, Standard and IphoneX, assigned in the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;
namespace LandeTor
{
	public class LevelScreenButtonManager : MonoBehaviour
	{
		public LevelScreenItems Standard;
		public LevelScreenItems IphoneX;
	}
}
