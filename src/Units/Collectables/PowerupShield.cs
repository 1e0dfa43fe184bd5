using System.Collections.Generic;
using Common;
using Units.Characters;

namespace Units.Collectables
{
	public class PowerupShield : Powerup
	{
		protected override void DoCollect(Character character, bool fromDock)
		{
			base.DoCollect(character, fromDock);

			// Get all registered characters
			List<Character> characters = GameController.Get().CharactersList();
			// Reads character before the empty check, so a dock pickup with a null character
			// throws here.
			int actualPlayerId = character.PlayerId;

			// No characters in this game
			if (characters.Count == 0)
			{
				ProcessMoveWithPrioritizedActionTest(fromDock);
				return;
			}

			// Shield all characters which are from player's team and are not in dock
			for (int i = 0; i < characters.Count; ++i)
			{
				// Docked or frozen characters and the other team's characters get no shield.
				if (characters[i].IsDocked || characters[i].IsFreezed || characters[i].PlayerId != actualPlayerId)
					continue;

				characters[i].ActivateShield();
			}
			ProcessMoveWithPrioritizedActionTest(fromDock);
		}

		protected override void OnCollect(Character character)
		{
			valdetix.GameCtrl.Push(new Actions.StartSfx("Collect_Powerup_Shield"));
		}
	}
}
