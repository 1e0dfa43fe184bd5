/*
 * Runs a targeted freeze from an owner character against enemy characters. The before step marks
 * unshielded enemies that are neither frozen nor docked as freeze targets in AvailableTargets,
 * while shielded ones only play a defence animation. The coroutine waits until Targets has entries
 * and then sets IsFreezed on each of them in a single frame, without pausing the timer.
 */
namespace Actions.Targeted
{
using System.Collections;
using System.Collections.Generic;
using Common;
using valdetix;
using valdetix.Utils;
using Units;
using Units.Characters;

public class FreezeEnemy : TargetedAction
{
	public FreezeEnemy(Character owner)
		: base(owner)
	{
		this.UseCoroutine = true;
	}

	public override GameCtrl.GCResult DoActionBeforeCoroutine(GameCtrl controller)
	{
		List<Character> characters = GameController.Get().CharactersList();
		if (characters == null)
		{
			characters = GameController.Get().CharactersList();
		}
		if (characters.Count == 0)
		{
			this.NoTargetsAvailable = true;
			return null;
		}
		for (int i = 0; i < characters.Count; i++)
		{
			if (characters[i].PlayerId != this.OwnerPlayerId && !characters[i].IsFreezed && !characters[i].IsDocked)
			{
				// Shielded enemies are left out of the targets and only play the defence
				// animation, or its bomb variant when they hold a bomb.
				if (characters[i].HasShield)
				{
					if (characters[i].HasBomb && !characters[i].IsFreezed)
					{
						characters[i].SetUnitAnimationTrigger("Defence_0WithBomb", false);
					}
					else if (!characters[i].IsFreezed)
					{
						characters[i].SetUnitAnimationTrigger("Defence_0", false);
					}
				}
				else
				{
					characters[i].SetIsTargeted(true, "FreezeTarget");
					AvailableTargets.Add(characters[i]);
				}
			}
		}
		// True when no enemy was eligible or all of them were shielded.
		NoTargetsAvailable = (AvailableTargets.Count == 0);
		return null;
	}

	public override IEnumerator DoActionCoroutine(GameCtrl controller)
	{
		if (NoTargetsAvailable)
		{
			yield break;
		}
		// The coroutine waits one frame at a time until targets are chosen, and leaves early if
		// NoTargetsAvailable becomes true.
		while (Targets == null || (Targets != null && Targets.Count == 0))
		{
			if (NoTargetsAvailable)
			{
				yield break;
			}
			WaitingForTargets = true;
			yield return null;
		}
		WaitingForTargets = false;
		Character character = null;
		for (int i = 0; i < Targets.Count; i++)
		{
			character = Targets[i] as Character;
			character.IsFreezed = true;
		}
		yield break;
	}

	public override GameCtrl.GCResult DoActionAfterCoroutine(GameCtrl controller)
	{
		return null;
	}
}
}
