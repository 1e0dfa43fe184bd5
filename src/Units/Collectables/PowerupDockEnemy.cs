/*
 * Collecting this powerup pushes a DockEnemy action tagged POWERUP_ROCKET and then the follow-up
 * action; OnCollect adds its collect sound.
 */
using Actions.Targeted;
using Units.Characters;

namespace Units.Collectables
{
	public class PowerupDockEnemy : Powerup
	{
		protected override void DoCollect(Character character, bool fromDock)
		{
			base.DoCollect(character, fromDock);

			DockEnemy dockEnemy = new DockEnemy(character, Character.DockingReason.POWERUP_ROCKET);
			valdetix.GameCtrl.Push(dockEnemy);
			ProcessMoveWithPrioritizedActionTest(fromDock);
		}

		protected override void OnCollect(Character character)
		{
			valdetix.GameCtrl.Push(new Actions.StartSfx("Collect_Powerup_DockEnemy"));
		}
	}
}
