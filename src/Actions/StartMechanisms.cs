/*
 * Runs the board mechanisms after a move while the turn timer is paused. It first waits until
 * every arrow hexagon has settled, then until each character's hammer has finished. It then starts
 * and waits for rotator mechanisms one at a time, and after that lift mechanisms in the same way.
 * The playerChanged flag decides whether mechanisms set to start on a player change are started.
 */
namespace Actions
{
using System.Collections;
using System.Collections.Generic;
using Common;
using valdetix;
using Playground.Hexagons;
using Playground.Mechanisms;
using Units.Characters;

public class StartMechanisms : GameCtrl.GCAction
{
	private bool _playerChanged;

	public StartMechanisms(bool playerChanged)
	{
		this._playerChanged = playerChanged;
		this.UseCoroutine = true;
	}

	public override IEnumerator DoActionCoroutine(GameCtrl controller)
	{
		GameController gc = controller as GameController;
		gc.PauseTimer();
		List<Hexagon> hexagons = gc.Playground.HexagonScripts;
		bool arrowInProgress = true;
		// Repeats full scans until one finds no busy arrow. A settled arrow is in the DOWN state
		// and is neither moving nor rotating. The scan yields one frame for each busy arrow it
		// meets, so two busy arrows cost two frames per scan.
		while (arrowInProgress)
		{
			arrowInProgress = false;
			for (int i = 0; i < hexagons.Count; i++)
			{
				HexArrows arrow = hexagons[i] as HexArrows;
				if (arrow != null && (arrow.GetSelectionState != HexArrows.SelectionState.DOWN || arrow.IsMoving || arrow.IsRotating))
				{
					arrowInProgress = true;
					yield return null;
				}
			}
		}
		List<Character> characters = GameController.Get().CharactersList();
		// This makes a single pass, waiting on each character in turn until its hammer is no
		// longer in progress.
		while (true)
		{
			for (int j = 0; j < characters.Count; j++)
			{
				while (characters[j].ThorHammerInProgress)
				{
					yield return null;
				}
			}
			break;
		}
		// All rotators finish before any lift is started.
		List<RotatorMechanism> rotators = gc.Playground.Mechanisms<RotatorMechanism>();
		while (rotators.Count > 0)
		{
			RotatorMechanism rotator = rotators[0];
			// PLAYER_CHANGE mechanisms start only when the player changed, while PLAYER_MOVE ones
			// always start. Each one is waited for even if it did not start.
			if ((rotator.StartingType == Mechanism.StartingEventType.PLAYER_CHANGE && _playerChanged) || rotator.StartingType == Mechanism.StartingEventType.PLAYER_MOVE)
			{
				rotator.StartMechanism();
			}
			while (rotator.InProgress)
			{
				yield return null;
			}
			// The first entry is removed only after its wait, so mechanisms run strictly one after
			// another in list order.
			rotators.RemoveAt(0);
		}
		List<LiftMechanism> lifts = gc.Playground.Mechanisms<LiftMechanism>();
		while (lifts.Count > 0)
		{
			LiftMechanism lift = lifts[0];
			if ((lift.StartingType == Mechanism.StartingEventType.PLAYER_CHANGE && _playerChanged) || lift.StartingType == Mechanism.StartingEventType.PLAYER_MOVE)
			{
				lift.StartMechanism();
			}
			while (lift.InProgress)
			{
				yield return null;
			}
			lifts.RemoveAt(0);
		}
		// Pairs with PauseTimer at the start; the timer stays paused for the whole coroutine.
		gc.UnpauseTimer();
		yield break;
	}
}
}
