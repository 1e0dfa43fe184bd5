/*
 * Lets a character's twister hit each opposing character that is not docked, shielded or frozen.
 * The before-coroutine step collects those enemies into AvailableTargets. The coroutine then
 * pauses the turn timer, spawns the twister effect at the owner's position and waits for it to
 * finish. NoTargetsAvailable links the two steps: when it is set, the coroutine exits before
 * pausing, so no unmatched pause occurs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using valdetix; using static valdetix.GameCtrl;
using Common;
using Units;
using Units.Characters;
using Playground.Hexagons;
using GOE;

namespace Actions
{
	namespace Targeted
	{
		public class StartTwister : TargetedAction
		{
			public StartTwister(Character owner) : base(owner) { UseCoroutine = true; }

			override public GCResult DoActionBeforeCoroutine (GameCtrl controller) 
			{
				int ownerPlayerId = Owner.PlayerId;
				List <Character> characters = GameController.Get().CharactersList();

				if (characters.Count == 0) 
				{
					NoTargetsAvailable = true;
					return null;
				}

				List <Character> targets = new List<Character>();

				for (int i = 0; i < characters.Count; i++) 
				{
					// Runs for every shielded character, including the owner's side, before the
					// skip below. Shielded units therefore show a defence pose even though they
					// are never targeted, and the bomb-carrying variant picks the matching
					// trigger. A frozen character gets no animation.
					if (characters[i].HasShield) 
					{
						if (!characters[i].IsFreezed && characters[i].HasBomb) 
						{
							characters[i].SetUnitAnimationTrigger("Defence_0WithBomb", false);
						} else if (!characters[i].IsFreezed) 
						{
							characters[i].SetUnitAnimationTrigger("Defence_0", false);
						}
					}
					// Docked, shielded and frozen characters are dropped. Of the rest, only those
					// with a player id different from the owner's become targets.
					if (characters[i].IsDocked || characters[i].HasShield || characters[i].IsFreezed) continue;
					
					if (characters[i].PlayerId != ownerPlayerId)
						targets.Add(characters[i]);
				}

				if (targets.Count == 0) 
				{
					NoTargetsAvailable = true;
					return null;
				}
		
				for (int i = 0; i < targets.Count; i++) 
				{
					AvailableTargets.Add (targets[i]);
				}

				NoTargetsAvailable = AvailableTargets.Count == 0;

				return null;
			}
		
			override public IEnumerator DoActionCoroutine (GameCtrl controller) 
			{
				if (NoTargetsAvailable)
					yield break;
	
				WaitingForTargets = false;

				//Time spent on animating twister effect will not count into player move time
				GameController gc = controller as GameController;
				gc.PauseTimer();

				List <Character> targetsCopy = new List<Character>();
				int i = 0;
				while (i < AvailableTargets.Count) 
				{
					targetsCopy.Add(AvailableTargets[i] as Units.Characters.Character);
					i++;
				}

				if (targetsCopy.Count > 0) 
				{
					// The effect data receives its own list, built from AvailableTargets cast to
					// Character.
					Twister.Data data = new Twister.Data(targetsCopy);

					StartGOEffect startGoe = new StartGOEffect("GOE_Twister", GameObject.Find("GObjects").transform, Owner.transform.position, data);
					valdetix.GameCtrl.Push(startGoe);
					// The result is read right after Push to reach the Twister component that the
					// wait loop below polls.
					StartGOEffectResult result = startGoe.Result as StartGOEffectResult;
					Twister twister = result.EffectObject.GetComponent<Twister>();

					//wait for twister to animate
					yield return new WaitForEndOfFrame();
					while (twister.IsTwisting)
						yield return null;

				}

				//animation done, resume timer
				gc.UnpauseTimer();

			}

			override public GCResult DoActionAfterCoroutine (GameCtrl controller) 
			{
				return null;
			}

		}
	}
}
