/*
 * Collecting this powerup pushes a StartTwister action for the collecting character and then the
 * follow-up action; OnCollect adds its collect sound.
 */
using Common;
using Actions.Targeted;
using Units.Characters;

namespace Units.Collectables
{
	public class PowerupShuffleEnemies : Powerup
	{
		protected override void DoCollect(Character character, bool fromDock)
		{
			base.DoCollect(character, fromDock);

			StartTwister startTwister = new StartTwister(character);
			valdetix.GameCtrl.Push(startTwister);
			ProcessMoveWithPrioritizedActionTest(fromDock);
		}

		protected override void OnCollect(Character character)
		{
			valdetix.GameCtrl.Push(new Actions.StartSfx("Collect_Powerup_ShuffleEnemies"));
		}
	}
}
