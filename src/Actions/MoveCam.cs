/*
 * Action that starts a camera movement by trigger name on the GameController's camera controller.
 * When run as a coroutine, it then waits until that camera controller no longer reports
 * InProgress.
 */
using System.Collections;
using System.Collections.Generic;
using Common;
using UnityEngine;
using valdetix;

namespace Actions
{
	public class MoveCam : GameCtrl.GCAction
	{
		private string _triggerName;

		public MoveCam(string movement, bool useCoroutine, bool executeImmediately)
		{
			ExecuteImmediately = executeImmediately;
			UseCoroutine = useCoroutine;
			// Immediate execution and a coroutine exclude each other. Asking for both fails a
			// Debug.Assert, yet both flags stay set as given.
			if (ExecuteImmediately && useCoroutine) {
				Debug.Assert(false, "Actions.MoveCam(string movement, bool useCoroutine, bool executeImmediately) - cannot be ExecuteImmediately and UseCoroutine together!!!", false);
			}

            _triggerName = movement;
		}

		override public GameCtrl.GCResult DoActionBeforeCoroutine(GameCtrl controller)
		{			
			var gameController = controller as GameController;
			gameController.CamCtrl.StartMovement(_triggerName);
            return null;
		}

		override public IEnumerator DoActionCoroutine(GameCtrl controller)
		{						
			var gameController = controller as GameController;
			while (gameController.CamCtrl.InProgress){
				yield return null;
			}
        }
	}
}
