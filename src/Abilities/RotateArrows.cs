/*
 * Ability whose effect runs the playground's RotateAllArrowsCoroutine as a child coroutine and
 * ends when that coroutine ends. Data builds the matching AbilityData under the same name that
 * Start assigns.
 */
using Playground;

using System.Collections;

using UnityEngine;

using Common;
using Units.Characters;

namespace Abilities
{
	public class RotateArrows : Ability
	{		
        public RotateArrows() {}

        protected override void Start()
        {
            Name = "RotateArrows";
        }
        
        public override IEnumerator ProcessCoroutine(AbilityData data)
        {   
            GameController controller = GameController.Get();
            yield return StartChildCoroutine( controller.Playground.RotateAllArrowsCoroutine(true, false, false) );
        }

        public class Data : AbilityData{
            public Data(int ownerPlayerId) : base("RotateArrows", ownerPlayerId){}
        }
	}
}
