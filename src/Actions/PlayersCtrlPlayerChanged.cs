/*
 * Ends one player's turn and hands control to the next, in three steps. The before step blocks
 * touch, broadcasts COMMON_PLAYER_CHANGED_START, returns sitting or greeting characters to idle,
 * restores their normal material and clears all selections. The coroutine waits for the AI and the
 * next-player banner. The after step marks the new player's characters as actual, queues hint
 * effects, lets the playground process the change, broadcasts COMMON_PLAYER_CHANGED_END and turns
 * touch back on. Touch stays disabled from the first step until the last.
 */
namespace Actions
{
using System;
using System.Collections;
using System.Collections.Generic;
using Common;
using valdetix;
using UnityEngine;

public class PlayersCtrlPlayerChanged : GameCtrl.GCAction
{
	private Common.PlayersController.Player _previousPlayer;

	private Common.PlayersController.Player _newPlayer;

	private bool _timeIsUp;

	public PlayersCtrlPlayerChanged(Common.PlayersController.Player previousPlayer, Common.PlayersController.Player newPlayer, bool timeIsUp)
	{
		this._previousPlayer = previousPlayer;
		this._newPlayer = newPlayer;
		this._timeIsUp = timeIsUp;
	}

	public override GameCtrl.GCResult DoActionBeforeCoroutine(GameCtrl controller)
	{
		GameController.Get().DisableObjectsTouch();
		this.UseCoroutine = true;
		// Listeners get the start message before any character or selection is reset.
		MessengerGlobal<Common.PlayersController.Player, Common.PlayersController.Player>.Broadcast("COMMON_PLAYER_CHANGED_START", this._previousPlayer, this._newPlayer);
		List<Units.Characters.Character> characters = GameController.Get().CharactersList();
		for (int i = 0; i < characters.Count; i++)
		{
			// Sitting takes precedence: a character that is both sitting and saying hello only
			// gets SitToIdle.
			if (characters[i].IsInSitting())
			{
				characters[i].SetUnitAnimationTrigger("SitToIdle", false);
			}
			else if (characters[i].IsInSayHello())
			{
				characters[i].SetUnitAnimationTrigger("CancelSayHello", false);
			}
			characters[i].BackFromHighlightMaterialToNormal();
		}
		GameController.Get().Playground.DeselectAllCharacters();
		GameController.Get().Playground.DeselectAllHexagons();
		return null;
	}

	public override IEnumerator DoActionCoroutine(GameCtrl controller)
	{
		// The AI wait and the banner only run while the game is in progress. In any other state
		// the coroutine ends at once.
		if (controller.State == (int)GameController.ControllerState.GAME_IN_PROGRESS)
		{
			AI.AIPlayer ai = (controller as GameController).GetComponent<AI.AIPlayer>();
			while (ai.InProgress)
			{
				yield return null;
			}
			yield return new WaitForSeconds(0.5f);
			(controller as GameController).GameUICtrl.ShowNextPlayerAnimation();
			while ((controller as GameController).GameUICtrl.NextPlayerAnmInProgress)
			{
				yield return null;
			}
		}
		yield break;
	}

	public override GameCtrl.GCResult DoActionAfterCoroutine(GameCtrl controller)
	{
		if (Config.Instance.ShufflePortalsOnPlayerChange)
		{
			// ShufflePortals marks itself ExecuteImmediately in its constructor.
			ShufflePortals action = new ShufflePortals();
			GameCtrl.Push(action);
		}
		GameController gameController = controller as GameController;
		List<Units.Characters.Character> characters = GameController.Get().CharactersList();
		// Stays true when the new player has no characters at all, but then the loop below pushes
		// nothing.
		bool allDocked = true;
		for (int i = 0; i < characters.Count; i++)
		{
			if (characters[i].PlayerId == this._newPlayer.Id && !characters[i].IsDocked)
			{
				allDocked = false;
			}
			// Every character's IsActual is rewritten, so the previous player's characters lose it
			// in the same pass.
			characters[i].IsActual = (characters[i].PlayerId == this._newPlayer.Id);
		}
		if (allDocked)
		{
			for (int j = 0; j < characters.Count; j++)
			{
				// The push hint appears only when all of the new player's characters are docked,
				// and it skips AI characters.
				if (characters[j].PlayerId == this._newPlayer.Id && !characters[j].IsAI)
				{
					GOE.FingerPush.Data data = new GOE.FingerPush.Data(GOE.FingerPush.VisualType.UNDER_CHARACTER);
					GameCtrl.Push(new StartGOEffect("GOE_push", characters[j].gameObject.transform, Vector3.zero, data));
				}
			}
		}
		for (int k = 0; k < characters.Count; k++)
		{
			// Any old tutorial hint is destroyed on every character before new hints are queued
			// for the new human player's unselected characters.
			if (characters[k].transform.Find("GOE_TutorialFirstJumpPush") != null)
			{
				UnityEngine.Object.Destroy(characters[k].transform.Find("GOE_TutorialFirstJumpPush").gameObject);
			}
			if (characters[k].PlayerId == this._newPlayer.Id && !this._newPlayer.IsAI && !characters[k].Selectable.IsSelected)
			{
				GOE.FingerPush.Data tutorialData = new GOE.FingerPush.Data(GOE.FingerPush.VisualType.UNDER_CHARACTER);
				GameCtrl.Push(new StartGOEffect("GOE_TutorialPush", characters[k].gameObject.transform, Vector3.zero, tutorialData));
			}
		}
		gameController.Playground.ProcessPlayerChange();
		MessengerGlobal<Common.PlayersController.Player, Common.PlayersController.Player>.Broadcast("COMMON_PLAYER_CHANGED_END", this._previousPlayer, this._newPlayer);
		GameController.Get().IncrementMovementsCount();
		// Unused assets are unloaded every fifth count, for example at 5, 10 and 15 but not at 11.
		if (GameController.Get().MovementsCount % 5 == 0)
		{
			Resources.UnloadUnusedAssets();
		}
		GameController.Get().EnableObjectsTouch();
		return null;
	}
}
}
