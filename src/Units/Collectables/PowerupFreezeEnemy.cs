/*
 * Collecting this powerup pushes a FreezeEnemy action for the collecting character and then the
 * follow-up action; OnCollect adds its collect sound.
 */
using UnityEngine;
using Actions.Targeted;
using Units.Characters;

namespace Units.Collectables
{
	public class PowerupFreezeEnemy : Powerup
	{
		protected override void DoCollect(Character character, bool fromDock)
		{
			base.DoCollect(character, fromDock);

			FreezeEnemy freezeEnemy = new FreezeEnemy(character);
			valdetix.GameCtrl.Push(freezeEnemy);
			ProcessMoveWithPrioritizedActionTest(fromDock);
		}

		protected override void OnCollect(Character character)
		{
			valdetix.GameCtrl.Push(new Actions.StartSfx("Collect_Powerup_FreezeEnemy"));
		}
	}
}
