/*
 * Moves characters to new places at the start of play by queuing one MoveUnitToHexagon action for
 * each targeted character, each set to find a free hexagon on its own. A player id of -1 targets
 * every character. The character list can be passed in; if it is not, it is read from the game
 * controller when the coroutine runs.
 */
namespace Actions
{
using System.Collections;
using System.Collections.Generic;
using Common;
using valdetix;
using Playground.Hexagons;
using Units.Characters;

public class ShuffleCharactersOnStart : GameCtrl.GCAction
{
	private List<Character> _characters;

	/// <summary>
	/// -1 means no filter, so the characters of all players are moved.
	/// </summary>
	private int _targetedPlayerId = -1;

	public ShuffleCharactersOnStart(int targetedPlayerId, List<Character> characters)
	{
		this._characters = characters;
		this._targetedPlayerId = targetedPlayerId;
		this.UseCoroutine = true;
	}

	public ShuffleCharactersOnStart(int targetedPlayerId)
	{
		this._targetedPlayerId = targetedPlayerId;
		this.UseCoroutine = true;
	}

	public override IEnumerator DoActionCoroutine(GameCtrl controller)
	{
		if (_characters == null)
		{
			_characters = GameController.Get().CharactersList();
		}
		List<Character> targetedCharacters = new List<Character>();
		if (_characters == null)
		{
			_characters = GameController.Get().CharactersList();
		}
		// When there are no characters, or none that match, nothing is queued.
		if (_characters.Count == 0)
		{
			yield break;
		}
		for (int i = 0; i < _characters.Count; i++)
		{
			if (_characters[i].PlayerId == _targetedPlayerId || _targetedPlayerId == -1)
			{
				targetedCharacters.Add(_characters[i]);
			}
		}
		if (targetedCharacters.Count == 0)
		{
			yield break;
		}
		MoveUnitToHexagon moveToHexagon = null;
		Character activeCharacter = targetedCharacters[0];
		// The loop always takes the first remaining character and then removes it, so each one is
		// pushed exactly once in list order: for A, B, C it pushes A, then B, then C.
		while (activeCharacter != null)
		{
			// The target hexagon is null because FindActualFreeHexagon is set on the next line.
			moveToHexagon = new MoveUnitToHexagon(activeCharacter, null, null, false);
			moveToHexagon.FindActualFreeHexagon = true;
			GameCtrl.Push(moveToHexagon);
			targetedCharacters.Remove(activeCharacter);
			if (targetedCharacters.Count > 0)
			{
				activeCharacter = targetedCharacters[0];
			}
			else
			{
				activeCharacter = null;
			}
		}
		yield break;
	}
}
}
