/*
 * Collecting this powerup pushes a Teleport action for the collecting character and then the
 * follow-up action; OnCollect adds its collect sound.
 */
using Actions.Targeted;
using Units.Characters;

namespace Units.Collectables
{
	public class PowerupTeleport : Powerup
	{
		protected override void DoCollect(Character character, bool fromDock)
		{
			base.DoCollect(character, fromDock);

			Teleport teleport = new Teleport(character);
			valdetix.GameCtrl.Push(teleport);
			ProcessMoveWithPrioritizedActionTest(fromDock);
		}

		protected override void OnCollect(Character character)
		{
			valdetix.GameCtrl.Push(new Actions.StartSfx("Collect_Powerup_Teleport"));
		}
	}
}
