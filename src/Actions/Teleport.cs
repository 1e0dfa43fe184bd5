/*
 * Moves the owner onto a chosen free hexagon. The before-coroutine step highlights every NORMAL
 * hexagon with no attached units and lists it as a candidate. The coroutine keeps
 * WaitingForTargets true while Targets is unset, exits on cancellation, and otherwise jumps the
 * owner to each chosen hexagon in turn with a spring sound.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using valdetix; using static valdetix.GameCtrl;
using Common;
using Playground.Hexagons;
using GOE;

namespace Actions
{
	namespace Targeted
	{
		public class Teleport : TargetedAction
		{
			private List<GameObject>	_GOEObjects;
			public Teleport(Units.Characters.Character owner) : base(owner) 
			{ 
				_GOEObjects = new List<GameObject>();
				UseCoroutine = true; 
			}
	
			override public GCResult DoActionBeforeCoroutine (GameCtrl controller) 
			{
				List <Hexagon> hexagons = GameController.HexagonScripts();
			
				for (int i = 0; i < hexagons.Count; i++) 
				{
					if (hexagons[i].Definition.HexagonType == Hexagon.HexagonType.NORMAL && hexagons[i].AttachedUnits.Count == 0) {
						hexagons[i].SetIsTargeted(true, "Highlight");
						AvailableTargets.Add (hexagons[i]);
					}
				}
								
				if (this.AvailableTargets.Count == 0) {
					this.NoTargetsAvailable = true;
					return null;
				}
		
				NoTargetsAvailable = this.AvailableTargets.Count == 0;
	
				return null;
			}
		
			override public IEnumerator DoActionCoroutine (GameCtrl controller) 
			{
				if (NoTargetsAvailable)
					yield break;
	
				while (Targets == null || (Targets != null && Targets.Count == 0))
				{
					if (NoTargetsAvailable) {
						// On cancellation, the tracked effect objects are stopped or destroyed
						// before the coroutine exits.
						DestroyAllGOE();
					    yield break;
					}

					WaitingForTargets = true;
					
					yield return null;
				}


				Playground.Hexagons.Hexagon hexagon = null;
		
				WaitingForTargets = false;

				DestroyAllGOE();

				for (int i = 0; i < Targets.Count; i++) 
				{
					hexagon = Targets[i] as Playground.Hexagons.Hexagon;
					valdetix.GameCtrl.Push(new StartSfx("Spring_Use"));
					Owner.JumpToHexagon(hexagon);

					// Waits until the jump finishes and the owner reports the target as its
					// current hexagon, so the next jump, or the end of the action, starts from the
					// new position.
					while (Owner.IsMoving) {
						yield return null;
					}

					int movesCount = (controller as GameController).PlayersController.GetActualPlayer.ActualMovesCount;
					while (Owner.ActualHexagon != hexagon)
						yield return null;

					// A one-second pause follows only when the current player's ActualMovesCount,
					// read after the jump, is exactly 1.
					if (movesCount == 1)
						yield return new WaitForSeconds(1);
				}
		
			}

			override public GCResult DoActionAfterCoroutine (GameCtrl controller) 
			{
	
				return null;
			}
			
			private void DestroyAllGOE()
			{
				for (int i = 0; i < _GOEObjects.Count; i++) {
					// Objects that carry a PortalTarget end through its StopEffect; any other
					// object is passed to Object.Destroy.
					PortalTarget portalScript = _GOEObjects[i].GetComponent<PortalTarget>();
					if (portalScript != null)
						portalScript.StopEffect();
					else
						Object.Destroy(_GOEObjects[i]);
				}

			}
		}
	}

}
