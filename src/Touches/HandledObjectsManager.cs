/*
 * Game-specific touch handler built on the valdetix touch manager. It ignores real touches during
 * an AI player's turn. On touch begin, ProcessTouch rejects the touch while the game controller is
 * in a blocking state. While an action coroutine runs it only lets the player pick a target;
 * otherwise it changes the selection and forwards the touch to the selected object.
 * SelectablesChange turns a selection switch into queued GameCtrl actions: moving a character onto
 * an opponent, onto a plain hexagon, or through a portal. A touch can also be injected with the
 * "SIMULATE_TOUCH" message, which calls ProcessTouch directly and skips the AI check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using valdetix;
using valdetix.TouchManager;
using Playground.Hexagons;

namespace Touches
{
	public class HandledObjectsManager : valdetix.TouchManager.HandledObjectsManager
	{
		/// <summary>
		/// Filled lazily on the first ProcessTouch call.
		/// </summary>
		private Common.GameController _gameController;
		/// <summary>
		/// Set from the current player on each processed touch and compared with character owners.
		/// </summary>
		private int _actualPlayerId = -1;
		
		/// <summary>
		/// Payload of the "SIMULATE_TOUCH" message: a screen position to treat as a touch start.
		/// </summary>
		public class SimulatedTouch
		{
			private Vector2 _actualPosition;

			public SimulatedTouch(Vector2 position)
			{
				_actualPosition = position;
			}
			public Vector2 ActualPosition { get { return _actualPosition; } }
		}
		
		public override List<RaycastHit> OnTouchBegan(TTouch ttouch)
		{
			if (Common.GameController.ActualPlayer().IsAI)
			{
				return null;
			}
			return ProcessTouch(ttouch);
		}
		
		/// <summary>
		/// Movement is not handled; both branches return null.
		/// </summary>
		public override List<RaycastHit> OnTouchMoved(TTouch ttouch)
		{
			if (Common.GameController.ActualPlayer().IsAI)
			{
				return null;
			}
			return null;
		}
		
		/// <summary>
		/// Ray casts from the touch's start position, not its end, to build the returned hits. It
		/// clears the handled transform but keeps the selection, and tells the selectable the touch
		/// ended unless it is ignored by the touch manager.
		/// </summary>
		public override List<RaycastHit> OnTouchEnded(TTouch ttouch)
		{
			if (Common.GameController.ActualPlayer().IsAI)
			{
				return null;
			}
			List<RaycastHit> hits = new List<RaycastHit>();
			this.RayCast(ttouch.StartPosition, ref hits);
				
			_handledTransform = null;
			if (_selectable != null && !_selectable.TouchManagerIgnored)
			{
				_selectable.TouchEnded(ttouch);
			}
			
			return hits;
		}
		
		/// <summary>
		/// Runs in two passes. A hit on HexArrows whose selectable is already selected wins
		/// outright and becomes the only hit. Otherwise the first hit carrying a Character is moved
		/// to the front and the others keep their order; for example [hex, character, arrows]
		/// becomes [character, hex, arrows].
		/// </summary>
		protected override void ApplyRaycastPriorities(ref List<RaycastHit> allHits)
		{
			for (int i = 0; i < allHits.Count; i++)
			{
				HexArrows hexArrows = allHits[i].transform.gameObject.GetComponent<HexArrows>();
				if (hexArrows != null && hexArrows.Selectable.IsSelected)
				{
					RaycastHit hit = allHits[i];
					allHits.Clear();
					allHits.Add(hit);
					return;
				}
			}
			
			int characterIndex = -1;
			for (int i = 0; i < allHits.Count; i++)
			{
				// Only the first character hit is recorded; once the index is set, later
				// characters are skipped.
				if (characterIndex == -1)
				{
					Units.Characters.Character character = allHits[i].transform.gameObject.GetComponent<Units.Characters.Character>();
					if (character != null)
					{
						characterIndex = i;
					}
				}
			}
			
			//move character to zero position
			if (characterIndex != -1)
			{
				List<RaycastHit> newAllHits = new List<RaycastHit>();
				newAllHits.Add(allHits[characterIndex]);
				for (int i = 0; i < allHits.Count; i++)
				{
					if (characterIndex == i)
					{
						continue;
					}
					newAllHits.Add(allHits[i]);
				}
				// Replaces the caller's list through the ref parameter instead of editing it in
				// place.
				allHits = newAllHits;
			}
			
		}
		
		private void Start()
		{
			MessengerGlobal<SimulatedTouch>.AddListener("SIMULATE_TOUCH", this.SimulateTouch);
		}
		
		private void OnDestroy()
		{
			// Removes the listener added in Start so the message is not delivered to a destroyed
			// handler.
			MessengerGlobal<SimulatedTouch>.RemoveListener("SIMULATE_TOUCH", this.SimulateTouch);
		}

		private List<RaycastHit> ProcessTouch(TTouch ttouch)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			if (_gameController == null)
			{
				_gameController = Common.GameController.Get();
			}
			// Any of these states returns an empty list before any ray cast. Because && binds
			// tighter than ||, the time test counts only when less than 0.5 seconds remain and the
			// timer is not ignored.
			if (_gameController.Paused || _gameController.CatapultSequenceInProgress || _gameController.TwisterSequenceInProgress || !_gameController.IsReady || _gameController.ObjectsTouchDisabled ||
				_gameController.RemainingTime() < 0.5f && !_gameController.TimerIgnored ||
				_gameController.State == (int)Common.GameController.ControllerState.GAME_FINISHED || _gameController.GameUICtrl.NextPlayerAnmInProgress)
			{
				return hits;
			}
			// Captured before the selection logic runs and compared again near the end.
			Common.PlayersController.Player player = Common.GameController.ActualPlayer();
			_actualPlayerId = player.Id;
			// RayCast fills hits and returns the transform the rest of the method works on.
			_handledTransform = this.RayCast(ttouch.StartPosition, ref hits);
			
			//hod cilem
			if (_gameController.RunningCoroutine != string.Empty)
			{
				{
					// Target picking: the touched unit must be marked as targeted and be among the
					// action's AvailableTargets. It then becomes the only target, and every
					// available target is unmarked. Selection is never changed while a coroutine
					// runs.
					Actions.Targeted.TargetedAction action = _gameController.ActualAction as Actions.Targeted.TargetedAction;
					if (action != null && _handledTransform != null)
					{
						Units.Unit targetedUnit = _handledTransform.GetComponent<Units.Unit>();
						if (targetedUnit != null && targetedUnit.GetIsTargeted())
						{
							bool matchFound = false;
							for (int i = 0; i < action.AvailableTargets.Count; i++)
							{
								if (targetedUnit == action.AvailableTargets[i])
								{
									matchFound = true;
									break;
								}
							}
							if (matchFound)
							{
								List<Units.Unit> targets = new List<Units.Unit>();
								targets.Add(targetedUnit);
								action.Targets = targets;
								for (int i = 0; i < action.AvailableTargets.Count; i++)
								{
									action.AvailableTargets[i].SetIsTargeted(false, string.Empty);
								}
							}
						}
					}
				}
				return hits;
			}
			
			//chce hrac hybat vybranym objektem?
			if (_handledTransform != null)
			{
				Selectable selectableOnTouch = _handledTransform.GetComponent<Selectable>();
				
				//existuje nejaky selectable, ktory je selected a nie je na ulozenej ceste?
				List<HexArrows> allArrows = Common.GameController.HexArrowsScripts();
				// The touch is swallowed while a different arrows selectable is selected and not
				// in the DOWN state.
				for (int i = 0; i < allArrows.Count; i++)
				{
					if (allArrows[i].Selectable.IsSelected && allArrows[i].Selectable != selectableOnTouch && allArrows[i].GetSelectionState != HexArrows.SelectionState.DOWN)
					{
						return hits;
					}
				}
				// lebo na toto sme boli navadni
				if (selectableOnTouch.TouchManagerIgnored && !selectableOnTouch.IsSelected)
				{
					return hits;
				}
				
				// An opponent's character can be touched only when its hexagon is selected, which
				// is the attack case; the player's own frozen characters ignore touches.
				Units.Characters.Character characterOnTouch = Units.Characters.Character.GetCharacterFromSelectable(selectableOnTouch);
				if (characterOnTouch != null && _actualPlayerId != characterOnTouch.PlayerId && !characterOnTouch.ActualHexagon.Selectable.IsSelected)
				{
					return hits;
				}
				if (characterOnTouch != null && characterOnTouch.IsFreezed && _actualPlayerId == characterOnTouch.PlayerId)
				{
					return hits;
				}
				
				// The old selectable is deselected first. If SelectablesChange queued a move, the
				// new selectable is stored and TouchBegan is skipped. Otherwise it is stored only
				// when the touch manager does not ignore it.
				if (_selectable != selectableOnTouch)
				{
					//selectable changed
					if (_selectable != null)
					{
						_selectable.Deselect();
					}
					if (SelectablesChange(_selectable as Selectable, selectableOnTouch))
					{
						_selectable = selectableOnTouch;
						return hits;
					}
					if (!selectableOnTouch.TouchManagerIgnored)
					{
						_selectable = selectableOnTouch;
					}
				}
				
				Common.PlayersController.Player actualPlayer = Common.GameController.ActualPlayer();
				// If the current player changed during this touch, for example after a queued
				// action, the touch is not forwarded.
				if (player != actualPlayer)
				{
					return hits;
				}
				if (_selectable != null && !_selectable.TouchManagerIgnored)
				{
					_selectable.TouchBegan(ttouch, _handledTransform);
				}
			}

			return hits;
		}
		
		private void SimulateTouch(SimulatedTouch simulatedTouch)
		{
			// Builds a touch with the manager's simulated id that starts at the broadcast
			// position.
			TTouch ttouch = new TTouch(Manager.SIMULATED_TOUCH_ID);
			ttouch.ProcessTouchBegan(simulatedTouch.ActualPosition);
			ProcessTouch(ttouch);
		}
		
		/// <summary>
		/// Returns true only when it has queued actions for the old selection's character; the
		/// caller then treats the touch as used.
		/// </summary>
		private bool SelectablesChange(Selectable oldSelectable, Selectable newSelectable)
		{
			Units.Characters.Character oldCharacter = oldSelectable != null ? oldSelectable.Owner.GetComponent<Units.Characters.Character>() : null;
			Units.Characters.Character newCharacter = newSelectable.Owner.GetComponent<Units.Characters.Character>();
			Playground.Hexagons.Hexagon newHexagon = newSelectable.Owner.GetComponent<Playground.Hexagons.Hexagon>();
			
			// Read before any DeselectAllHexagons call below, and passed to every queued move.
			List<Playground.Hexagons.Hexagon> highlightedHexagons = _gameController.Playground.GetHighlightedHexagons();
			
			if (oldCharacter != null && newCharacter != null && oldCharacter.PlayerId != newCharacter.PlayerId) //bicko
			{
				// The attack happens only when the opponent's hexagon is selected. All hexagons
				// are deselected, then the attacker is queued to move onto that hexagon.
				if (newCharacter.ActualHexagon.Selectable.IsSelected)
				{
					Playground.Hexagons.Hexagon duelHexagon = newCharacter.ActualHexagon;
					Common.GameController.Get().Playground.DeselectAllHexagons();
					GameCtrl.Push(new Actions.MoveUnitToHexagon(oldCharacter, duelHexagon, highlightedHexagons, false));
					return true;
				}
			}
			else if (oldCharacter != null && newHexagon != null && newHexagon.Selectable.IsSelected) //presuva sa cisty character
			{
				// A character that is not idle leaves the hexagon selection untouched and queues
				// nothing.
				if (!oldCharacter.IsInIdle()) { return false; }
				
				Common.GameController.Get().Playground.DeselectAllHexagons();
				// For an ARROWS hexagon the selection is cleared, but nothing is queued and false
				// is returned.
				if (newHexagon.Definition.HexagonType == Playground.Hexagons.Hexagon.HexagonType.ARROWS) { return false; }
				if (newHexagon.Definition.HexagonType == Playground.Hexagons.Hexagon.HexagonType.PORTAL)
				{
					// Portal sequence, queued in order: move onto the entry, an entry effect, hide
					// the unit, an exit effect at a random other portal, and a move onto the exit
					// with the last argument true. The hexagon switches are then queued to run as
					// coroutines.
					Playground.Hexagons.Hexagon exitPortalHexagon = Common.GameController.Get().Playground.FindRandomPortal(newHexagon);
					
					GameCtrl.Push(new Actions.MoveUnitToHexagon(oldCharacter, newHexagon, highlightedHexagons, false));
					GameCtrl.Push(new Actions.StartGOEffect("GOE_portalStart", newHexagon.transform, Vector3.zero));
					GameCtrl.Push(new Actions.HideUnit(oldCharacter));
					GameCtrl.Push(new Actions.StartGOEffect("GOE_portalEnd", exitPortalHexagon.transform, Vector3.zero));
					GameCtrl.Push(new Actions.MoveUnitToHexagon(oldCharacter, exitPortalHexagon, highlightedHexagons, true));
					// switch hexagons before destination hexagon will be changed
					Actions.SwitchHexagons switchHexagons = new Actions.SwitchHexagons(exitPortalHexagon, false);
					switchHexagons.UseCoroutine = true;
					switchHexagons.ExecuteImmediately = false;
					GameCtrl.Push(switchHexagons);
					if (Common.Config.Instance.ShuffleBothUsedPortalsAfterUse)
					{
						switchHexagons = new Actions.SwitchHexagons(newHexagon, false);
						switchHexagons.UseCoroutine = true;
						switchHexagons.ExecuteImmediately = false;
						GameCtrl.Push(switchHexagons);
					}
				}
				else
				{
					GameCtrl.Push(new Actions.MoveUnitToHexagon(oldCharacter, newHexagon, highlightedHexagons, false));
				}
				
				return true;
			}
			
			return false;
		}

		private bool IsActionOnEnd(GameCtrl.GCAction action)
		{
			// True when the action has reached the END progress state.
			return action.Progress == GameCtrl.GCAction.ProgressState.END;
		}
	}
}
