/*
 * Collecting this powerup hides its visuals at once and delays the actual collection until the
 * character's hammer effect ends. When the dock collects it, with no character, all playground
 * arrows are rotated before the follow-up action is pushed.
 */
using UnityEngine;
using System.Collections;
using Common;
using Units.Characters;

namespace Units.Collectables
{
	public class PowerupRotateArrows : Powerup
	{
		protected override void DoCollect(Character character, bool fromDock)
		{
			// Hide visuals
			Visuals.SetActive(false);
			StartForkCoroutine(DelayedCollectCoroutine(character, fromDock));
		}

		protected override void OnCollect(Character character)
		{
			valdetix.GameCtrl.Push(new Actions.StartSfx("Collect_Powerup_RotateArrows"));
		}

		IEnumerator DelayedCollectCoroutine(Character character, bool fromDock)
		{
			// Thor hammer
			if (character != null)
			{
				character.ProcessThorHammer();
				// Polls once per frame until the effect reports that it is done.
				while (character.ThorHammerInProgress)
				{
					yield return null;
				}
			}

			base.DoCollect(character, fromDock);
			GameController controller = GameController.Get();

			// Rotate all arrows if collected by the dock
			if (character == null)
			{
				StartForkCoroutine(controller.Playground.RotateAllArrowsCoroutine(true, false, false));
			}

			ProcessMoveWithPrioritizedActionTest(fromDock);
		}
	}
}
