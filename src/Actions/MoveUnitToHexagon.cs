/*
 * Coroutine action that moves a unit to a target hexagon. A non-character unit simply moves and is
 * waited for. A character first refuses blocked targets with a no-no animation. It then either
 * walks step by step along a shortest path through the filtered highlighted hexagons, or makes a
 * single direct move when it leaves a dock or has no usable path. On the walk it attacks enemies,
 * picks up bombs, stops at collectables, and hands off to TryToDetonateBomb at its own detonator.
 * Afterwards, a stepwise walk turns the character to the camera and may push the next player move.
 */
using Units;
using Units.Characters;
using Units.Collectables;
using Playground;
using Playground.Hexagons;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Common;

namespace Actions{
	public class MoveUnitToHexagon : valdetix.GameCtrl.GCAction
	{
		/// <summary>
		/// When this is set and no hexagon was given, the coroutine picks a random free normal
		/// hexagon as the target when it starts.
		/// </summary>
		public bool FindActualFreeHexagon;
        
        private Unit _unit;
		private Hexagon _hexagon;
        private List<Hexagon> _highlightedHexagons;
        /// <summary>
        /// Highlighted hexagons the character may walk through, after filtering. An empty list
        /// sends a character that is off the dock straight to the target in one move.
        /// </summary>
        private List<Hexagon> _shortestPathHexagons;
        private bool _immediately;		

		public MoveUnitToHexagon(Unit unit, Hexagon hexagon, List<Hexagon> highlightedHexagons, bool immediately)
		{
			_unit = unit;
			_hexagon = hexagon;
			_immediately = immediately;
			_highlightedHexagons = highlightedHexagons;
            // The filter runs in the constructor, so it reflects the board when the action is
            // created, not when it runs.
            InitHexagonsForShortestPath(_highlightedHexagons, _unit as Character);
            UseCoroutine = true;
		}

		override public IEnumerator DoActionCoroutine(valdetix.GameCtrl controller)
        {   
			if (FindActualFreeHexagon && _hexagon == null) {
				_hexagon = Common.GameController.RandomizedNormalFreeHexagon(false, false);
			}
            Character character = _unit as Character;
            
            // On a character's first jump from the dock with a recorded jump position, the target
            // is replaced by the playground hexagon nearest that position, overriding any target
            // given or chosen above.
            if (character != null && character.FirstJumpOnPlayground && character.JumpFromDockPosition != Vector3.zero){
                _hexagon = Hexagon.FindNearestHexagon(character.JumpFromDockPosition, 
                    GameController.Get().Playground.HexagonScripts
                );
            }

			if (character != null){
                Hexagon fixRotationHexagon = null;
                bool interruptMovement = false;

                // Any one of these stops the move with the no-no animation: a shielded enemy on
                // the target, an enemy bomb on the target, an enemy detonator, or the character's
                // own detonator while the character carries no bomb. The last case also shows the
                // bomb hint. An unshielded enemy does not stop it and is attacked on the way.
                if (_hexagon.AttachedUnit<Unit>() != null) {
                    Character enemy = _hexagon.AttachedUnit<Character>();    

                    if (enemy != null && enemy.PlayerId != character.PlayerId && enemy.HasShield) {
                        // A shielded enemy carrying a bomb plays the WithBomb defence, and
                        // otherwise the plain one. A frozen enemy plays neither but still blocks.
                        if (!enemy.IsFreezed && enemy.HasBomb){
                            enemy.SetUnitAnimationTrigger("Defence_0WithBomb", false);   
                        } else if (!enemy.IsFreezed ) {
                            enemy.SetUnitAnimationTrigger("Defence_0", false);    
                        }
                        interruptMovement = true;
                    }
                    else{
                        Bomb bomb = _hexagon.AttachedUnit<Bomb>();
                        if (bomb != null && bomb.PlayerId != character.PlayerId){
                            interruptMovement = true;
                        }
                    }
                } else if (_hexagon.Definition.HexagonType == Hexagon.HexagonType.DETONATOR && character.PlayerId != _hexagon.Definition.PlayerId){
                    interruptMovement = true;
                } else if (_hexagon.Definition.HexagonType == Hexagon.HexagonType.DETONATOR && character.PlayerId == _hexagon.Definition.PlayerId && !character.HasBomb){
                    ((HexDetonator)_hexagon).ShowVisualHintForBombNeeded();
                    Common.GameController.HintCollectBomb();
                    interruptMovement = true;
                }

                if (interruptMovement){
                    character.RunNoNoAnimation();
                    yield break;
                }
			
				// The stepwise walk needs a non-empty filtered path, a move that is not immediate,
				// and a start off the dock. A start on the dock takes the next branch, and every
				// other case takes the last one.
				if (_shortestPathHexagons.Count > 0 && !_immediately && character.ActualHexagon.Definition.HexagonType != Hexagon.HexagonType.DOCK) {
					List<Hexagon> shortestPathHexagons = new List<Hexagon>();

					// A neighbouring target is reached in a single step with no path search.
					// Either way the list holds the upcoming hexagons in order, and element 0 is
					// the next step.
					if (character.ActualHexagon.IsNeighbor(_hexagon)){
						shortestPathHexagons = new List<Hexagon>();
						shortestPathHexagons.Add(_hexagon);
					}else{
						shortestPathHexagons = PlayArea.GetHexagonsShortestPath(_unit.ActualHexagon, _hexagon, _shortestPathHexagons);
					}

					// The list is consumed from the front. Each pass moves to element 0 and
					// removes it, or clears the list after a collectable, so the loop ends at the
					// target or at the first stop.
					while (shortestPathHexagons.Count != 0){

                        // When the next step is an arrows hexagon and the one after it holds a
                        // shielded enemy, the walk stops before the arrows. The character's
                        // current hexagon is then used for the final turn to the camera.
                        if (shortestPathHexagons.Count == 2) {
                            Hexagon hexFirst = shortestPathHexagons[0];
                            Hexagon hexLast = shortestPathHexagons[1];

                            if (hexFirst.Definition.HexagonType == Hexagon.HexagonType.ARROWS){ 
                                Character attachedCharacter = hexLast.AttachedUnit<Character>();
                                if (attachedCharacter != null && 
                                    attachedCharacter.PlayerId != character.PlayerId && 
                                    attachedCharacter.HasShield) 
                                {
                                    fixRotationHexagon = character.ActualHexagon;
                                    break;
                                }
                            }
                        }

						Hexagon hexagon = shortestPathHexagons[0];	
						
						Bomb bomb = hexagon.AttachedUnit<Bomb>();
						// Before stepping onto its own bomb while already carrying one, the
						// character drops the carried bomb. It goes on the previous hexagon when
						// the character stands on arrows, and otherwise on its current hexagon.
						if (bomb != null && bomb.PlayerId == character.PlayerId && character.HasBomb){
							if (character.ActualHexagon.Definition.HexagonType == Hexagon.HexagonType.ARROWS){
								character.KeepBombOnHexagon(character.PreviousHexagon);
							}else{							
								character.KeepBombOnHexagon(character.ActualHexagon);
							}
						}
                        
                        // The character turns fully toward the next hexagon, and that direction is
                        // used only to pick the attack and movement trigger names.
                        Vector3 direction = Vector3.RotateTowards(character.transform.forward, 
							hexagon.transform.position - character.transform.position, 
							360.0f, 
							0.0f);
                        Character.MovementDirectionData movementData = Character.GetAnimationTriggerName(character, direction);
                        
                        Character enemy = hexagon.AttachedUnit<Character>();                        
                        // An enemy on the next hexagon is attacked first, and the walk waits for
                        // the attack to end. The following step then uses the ForwardNormal
                        // trigger.
                        if (enemy != null && enemy.PlayerId != character.PlayerId) {
                            character.StartAttack(enemy, movementData.Attack);
                            character.CreateSwordTrail();
                            while(character.AttackInProgress){
                                yield return null;
                            }
                            movementData.MovementNormal = "ForwardNormal";
                            // A shield blocks the move, so the character stays on its hexagon, the
                            // forward animation is cleared and the rest of the path is dropped.
                            if (enemy.HasShield){  
                                hexagon = character.ActualHexagon;
                                movementData.MovementNormal = string.Empty;        
                                fixRotationHexagon = hexagon;          
                                shortestPathHexagons.RemoveRange(1, shortestPathHexagons.Count - 1);
                            }
                            character.StopSwordTrails();
                        }

                        // An own bomb on the hexagon being entered switches to the TakeBomb
                        // variant of the trigger, so ForwardNormal becomes TakeBombForwardNormal.
                        bomb = hexagon.AttachedUnit<Bomb>();
                        if (bomb != null && bomb.PlayerId == character.PlayerId)
                        {
                            string trigger = "TakeBomb" + movementData.MovementNormal;   
                            movementData.MovementNormal = trigger;
                        }

                        // Reaching the character's own detonator hands control to
                        // TryToDetonateBomb and ends this action without moving onto that hexagon.
                        if (hexagon as HexDetonator && hexagon.Definition.PlayerId == character.PlayerId)
                        {
                            valdetix.GameCtrl.Push(new TryToDetonateBomb(character, hexagon));
                            yield break;
                        }

						character.MoveToHexagon(hexagon, _immediately, movementData.MovementNormal);
						yield return new WaitForEndOfFrame();

						while (character.IsMoving){
							// The bomb is collected partway through the move, once the animation
							// notification value reaches 2. TakeEnergy is set only if more steps
							// follow, and the pushed TakeCollectable runs immediately without a
							// coroutine. Clearing the local bomb afterwards keeps this from
							// happening twice.
							if (bomb != null && character.AnmNotificationValue >= 2.0f){
								if (shortestPathHexagons.Count > 1){
									bomb.TakeEnergy = true;
								}
								TakeCollectable takeCollectable = new TakeCollectable(character, bomb, false);
								takeCollectable.ExecuteImmediately = true;
								takeCollectable.UseCoroutine = false;
								valdetix.GameCtrl.Push(takeCollectable);
								bomb = null;
							}

							if (movementData.MovementNormal != string.Empty){
								character.IsAnmMovingTest();							
							}

							// When movement ends, the character is snapped to the hexagon's centre
							// at a height of 0.01, or at its current height plus 0.01 on a dock.
							// On the last step, that hexagon becomes the hexagon for the final
							// turn.
							if (!character.IsMoving)
							{
                                float posY = 0.0f;
                                if (hexagon.Definition.HexagonType == Hexagon.HexagonType.DOCK){
                                    posY = character.transform.position.y;
                                }
								character.transform.position = new Vector3(hexagon.transform.position.x, posY + 0.01f, hexagon.transform.position.z );
								if (shortestPathHexagons.Count == 1) {
									fixRotationHexagon = hexagon;
								}
							}
							
							yield return null;
						}

						// While the character is paused, the walk holds here before collectables
						// are checked.
						while (character.Paused) {							
							yield return null;
						}
											
						// A collectable on the reached hexagon ends this walk, and its
						// TakeCollectable runs after this action. If more path remains and the
						// hexagon holds no teleport power-up, the rest of the path is kept as the
						// collectable's prioritized action. For example, a path of X, Y, Z with a
						// collectable at X gives a new move to Z through Y and Z. TakeEnergy is
						// set only when the walk will not continue.
						Collectable collectable = hexagon.AttachedUnit<Collectable>();
						if (collectable != null)
						{
							bool willContinueInMovement = false;
							if (shortestPathHexagons.Count > 1) {
								List<Hexagon> highlightedHexagons = new List<Hexagon>();
								for (int i = 1; i < shortestPathHexagons.Count; i++) {
									highlightedHexagons.Add(shortestPathHexagons[i]);
								}
								Hexagon nextHexagon = shortestPathHexagons[shortestPathHexagons.Count - 1];
								if (hexagon.AttachedUnit<Units.Collectables.PowerupTeleport>() == null)
								{
									MoveUnitToHexagon moveUnit = new MoveUnitToHexagon(character, nextHexagon, highlightedHexagons, false);
									collectable.PrioritizedAction = moveUnit;
									willContinueInMovement = true;
								}
							}
							valdetix.GameCtrl.GCAction action = null;
							action = new TakeCollectable(character, collectable, false);

							if (!willContinueInMovement) {
								collectable.TakeEnergy = true;
							}
							AddPrioritizedActionOnEnd(action);
							shortestPathHexagons.Clear();
						}
						else
						{
							shortestPathHexagons.RemoveAt(0);							
						}
					}
				}else if (character.ActualHexagon.Definition.HexagonType == Hexagon.HexagonType.DOCK) {
                    Character enemy = _hexagon.AttachedUnit<Character>();                        
                    if (enemy != null && enemy.PlayerId != character.PlayerId) {
                        character.StartAttack(enemy, "AttackForwardNormal");
                        while(character.AttackInProgress){
                            yield return null;
                        }
                    }
					
					character.MoveToHexagon(_hexagon, _immediately);

					while (character.IsMoving){						
						yield return null;
					}
                    character.transform.forward = new Vector3(0, 0, 1);
					Collectable collectable = _hexagon.AttachedUnit<Collectable>();
					if (collectable != null){
						TakeCollectable takeCollectable = new TakeCollectable(character, collectable, true);						
						AddPrioritizedActionOnEnd(takeCollectable);
                        if (collectable as Bomb)
                        {                                                         
                            character.UnitAnimator.SetTrigger("FromNormalIdleToBombIdle");
                        }
					}
				} else {
					// Direct move, used when the move is immediate or no filtered path exists,
					// with any collectable taken after this action.
					character.MoveToHexagon(_hexagon, _immediately);

					while (character.IsMoving){
						yield return null;
					}

					Collectable collectable = _hexagon.AttachedUnit<Collectable>();
					if (collectable != null){
						TakeCollectable takeCollectable = new TakeCollectable(character, collectable, false);						
						AddPrioritizedActionOnEnd(takeCollectable);
					}
				}

                // This hexagon is set only by the stepwise walk: on its final step, at a shield
                // stop, or at an arrows stop. Direct moves skip this block.
                if (fixRotationHexagon){                    
                    int actMovesCount = GameController.Get().PlayersController.GetActualPlayer.ActualMovesCount;                    
                    character.RotateToCamera();
                    // The finger-push hint appears only for a character of the current player that
                    // is neither AI-controlled nor selected, and only while that player's
                    // ActualMovesCount is above 1.
                    if (character.PlayerId == GameController.Get().PlayersController.GetActualPlayer.Id && 
                        !character.IsAI && 
                        !character.Selectable.IsSelected && 
                        actMovesCount > 1)
                    {                        
						GOE.FingerPush.Data goeFingerPushData = new GOE.FingerPush.Data(GOE.FingerPush.VisualType.UNDER_CHARACTER);
						valdetix.GameCtrl.Push(new StartGOEffect("GOE_TutorialPush", character.gameObject.transform, Vector3.zero, goeFingerPushData));
                    }
                    // The next player move is pushed here only when no collectable lies on that
                    // hexagon.
                    if (fixRotationHexagon.AttachedUnit<Collectable>() == null){
                        valdetix.GameCtrl.Push(new PlayersCtrlProcessMove());
                    }
                }	
			}else{
				// Units that are not characters skip every check and simply move and are waited
				// for.
				_unit.MoveToHexagon(_hexagon, _immediately);

				while (_unit.IsMoving){					
					yield return null;
				}
			}
        }
        
        private void CheckArrowedPath(Hexagon startHexagon, Hexagon targetHexagon, ref List<Hexagon> availableHexagons)
        {
        }
        
        /// <summary>
        /// Keeps only the highlighted hexagons the character may pass through: none with an enemy
        /// bomb, no enemy detonator, and none holding one of the character's own team. Hexagons
        /// with enemy characters stay, so the walk can attack them. A null list leaves the path
        /// empty.
        /// </summary>
        private void InitHexagonsForShortestPath(List<Hexagon> highlightedHexagons, Character character)
        {
            _shortestPathHexagons = new List<Hexagon>();
			if (_highlightedHexagons == null) {
				return;
			}

            for (int i = 0; i < highlightedHexagons.Count; i++) {
                Hexagon hex = highlightedHexagons[i];
                Bomb bomb = hex.AttachedUnit<Bomb>();
                if (bomb != null && bomb.PlayerId != character.PlayerId) {
                    continue;
                }

                if (hex.Definition.HexagonType == Hexagon.HexagonType.DETONATOR &&
                    hex.Definition.PlayerId != character.PlayerId)
                {
                    continue;
                }

                Character anotherCharacter = hex.AttachedUnit<Character>();
                if (anotherCharacter != null && anotherCharacter.PlayerId == character.PlayerId) {
                    continue;
                }

                _shortestPathHexagons.Add(highlightedHexagons[i]);
            }
        }
	}
}
