using System;
using System.Collections;
using UnityEngine;

namespace KamiScripting
{
	/// <summary>
	/// Runs an action later on a behaviour's coroutines: at the end of the frame, or after a delay.
	/// Nothing runs if the behaviour is destroyed first.
	/// </summary>
	public static class DelayedCall
	{
		public static Coroutine AtEndOfFrame(MonoBehaviour host, Action action)
		{
			return host.StartCoroutine(Run(new WaitForEndOfFrame(), action));
		}

		public static Coroutine After(MonoBehaviour host, float seconds, Action action)
		{
			return host.StartCoroutine(Run(new WaitForSeconds(seconds), action));
		}

		private static IEnumerator Run(object wait, Action action)
		{
			yield return wait;
			action();
		}
	}
}
