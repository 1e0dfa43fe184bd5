/*
 * An action whose coroutine only waits the given number of seconds, in Unity's scaled time, before
 * finishing.
 */
using UnityEngine;
using System.Collections;
using valdetix; using static valdetix.GameCtrl;

namespace Actions
{
	public class Wait : GCAction
	{
		private float	WaitingTime = 1;
		public Wait(float time)
		{
			UseCoroutine = true;
			this.WaitingTime = time;
		}
		override public IEnumerator DoActionCoroutine (GameCtrl controller)
		{
			yield return new WaitForSeconds(WaitingTime);
		}

	}
}
