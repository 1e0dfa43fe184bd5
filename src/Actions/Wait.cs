using UnityEngine;
using System.Collections;
using valdetix; using static valdetix.GameCtrl; using GCController = valdetix.GameCtrl; // GCController/GCAction/GCResult: old names of GameCtrl and its nested types

namespace Actions
{
	/// <summary>
	/// Coroutine action that only delays for the given number of seconds.
	/// </summary>
	public class Wait : GCAction
	{
		private float	WaitingTime = 1;
		public Wait(float time)
		{
			UseCoroutine = true;
			this.WaitingTime = time;
		}
		/// <summary>
		/// For example, Wait(0.5f) pauses for half a second of scaled game time.
		/// </summary>
		override public IEnumerator DoActionCoroutine (GCController controller)
		{
			yield return new WaitForSeconds(WaitingTime);
		}

	}
}
