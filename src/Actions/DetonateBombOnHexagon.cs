/*
 * Coroutine action in which a character turns toward a detonator hexagon and plays its
 * putting-bomb-to-catapult animation along with a Mortar_Charge sound. Only after that animation
 * ends does DoActionAfterCoroutine call UseBomb on the hexagon.
 */
using Units.Characters;
using Units.Collectables;
using System.Collections;
using UnityEngine;
using Playground.Hexagons;
using valdetix;

namespace Actions{
	public class DetonateBombOnHexagon : GameCtrl.GCAction
	{
		private HexDetonator _hexagon;
		private Character _character;

		public DetonateBombOnHexagon(Character character, HexDetonator hexagon)
		{
			_character = character;
			_hexagon = hexagon;
			UseCoroutine = true;            
		}

		override public GameCtrl.GCResult DoActionBeforeCoroutine(GameCtrl controller){			
			return null;
		}

		override public IEnumerator DoActionCoroutine(GameCtrl controller)
        {   
			// A 360-radian step in RotateTowards turns the forward vector fully onto the direction
			// of the hexagon. That direction picks the turn trigger, which is set only when it is
			// non-empty.
			Vector3 direction = Vector3.RotateTowards(_character.transform.forward, 
							_hexagon.transform.position - _character.transform.position, 
							360.0f, 
							0.0f);
			Character.MovementDirectionData movementData = Character.GetAnimationTriggerName(_character, direction);
            if (movementData.TurnToCam != string.Empty)
            {
                _character.SetUnitAnimationTrigger(movementData.TurnToCam, false);
            }

            yield return new WaitForEndOfFrame();

            // Waiting for idle makes the bomb animation start only after any turn has finished.
            while (!_character.IsInIdle())
            {
                yield return null;
            }

            _character.ProcessPuttingBombToCatapultAnm();
            GameCtrl.Push(new StartSfx("Mortar_Charge"));
            // The short wait gives the animator time to enter the catapult state before the loop
            // below polls it.
            yield return new WaitForSeconds(0.1f);

            while (_character.IsInPuttingBombToCatapult())
            {
                // ForwardNormal is reset on every frame of the catapult animation, so a queued
                // forward trigger cannot start during it.
                _character.UnitAnimator.ResetTrigger("ForwardNormal");
                yield return null;
            }
		}

		override public GameCtrl.GCResult DoActionAfterCoroutine(GameCtrl controller)
		{
            _character.UseBomb(_hexagon);
			return null;
		}
	}
}
