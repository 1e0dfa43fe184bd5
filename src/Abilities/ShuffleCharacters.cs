/*
 * Abstract base for abilities that move a chosen set of characters to random free hexagons.
 * ProcessCoroutine filters the controller's character list by the subclass's ShuffleType, relative
 * to the owner in the AbilityData, and skips docked and shielded characters. It then pushes one
 * MoveUnitToHexagon action onto GameCtrl for each chosen character, in list order.
 */
using System.Collections;
using System.Collections.Generic;
using Playground;
using Playground.Hexagons;
using Actions;
using valdetix;
using Units.Characters;
using Units;

namespace Abilities
{
	public abstract class ShuffleCharacters : Ability
	{		
        public enum ShuffleType {YOURS, ENEMIES, ALL}
        protected ShuffleType _shuffleType = ShuffleType.ALL;

        protected ShuffleCharacters() {}

        public override IEnumerator ProcessCoroutine(AbilityData data)
		{
            int ownerPlayerId = data.OwnerPlayerId;
			List<Character> characters = Common.GameController.Get().CharactersList();
			if (characters.Count == 0) yield break;
			Hexagon hexagon = null;
			MoveUnitToHexagon moveToHexagon = null;
			Character activeCharacter = null;
			List<Character> correctCharacters = new List<Character> ();

			for (int i = 0; i < characters.Count; i++) {
				// Shielded characters are immune, and this applies to the owner's own characters
				// as well.
				if (characters [i].IsDocked || characters [i].HasShield) continue;
                if ((_shuffleType == ShuffleType.YOURS && characters [i].PlayerId == ownerPlayerId) ||
                    (_shuffleType == ShuffleType.ENEMIES && characters [i].PlayerId != ownerPlayerId) ||
                    _shuffleType == ShuffleType.ALL) 
                {
                    correctCharacters.Add (characters [i]);
				}
			}

			// Before each push the loop waits while the previously chosen character reports
			// IsMoving, so the pushes are spaced one character apart. After the last push there is
			// no wait, so the coroutine can end while that character is still moving.
			while (correctCharacters.Count > 0) {
				while (activeCharacter != null && activeCharacter.IsMoving) {
					yield return null;
				}
				activeCharacter = correctCharacters [0];
				// A new random free hexagon is drawn for each character at the moment its move is
				// pushed.
				hexagon = Common.GameController.RandomizedNormalFreeHexagon (false, false);			
				moveToHexagon = new MoveUnitToHexagon (activeCharacter, hexagon, null, false);
				GameCtrl.Push (moveToHexagon);
				correctCharacters.RemoveAt (0);
			}
		}

        public class ShuffleData : AbilityData{
            public ShuffleData(string name, int ownerPlayerId) : base(name, ownerPlayerId){}
        }
	}
}
