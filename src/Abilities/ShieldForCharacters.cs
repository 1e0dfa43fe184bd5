/*
 * Shield ability that activates the shield of every undocked character owned by the player named
 * in the AbilityData. It reads the character list from the game controller each time it runs and
 * stops at once if the list is empty. It never yields otherwise, so the whole effect happens in
 * the coroutine's first step.
 */
using Playground;
using Units.Characters;
using Units.Collectables;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Playground.Hexagons;

namespace Abilities
{
	public class ShieldForCharacters : Ability
	{		
        public ShieldForCharacters() {}

        protected override void Start()
        {
            Name = "Shield";
        }

        public override IEnumerator ProcessCoroutine(AbilityData data)
		{
			List<Character> characters = Common.GameController.Get().CharactersList();
			int ownerPlayerId = data.OwnerPlayerId;
			if (characters.Count == 0){                
                yield break;
            }

			for (int i = 0; i < characters.Count; i++){
				// Docked characters are skipped even when their owner matches.
				if (characters[i].IsDocked) continue;
				if (characters[i].PlayerId == ownerPlayerId) {
					characters [i].ActivateShield ();
				}
			}
		}

        public class ShieldData : AbilityData{
            public ShieldData(int ownerPlayerId) : base("Shield", ownerPlayerId){}
        }
	}
}
