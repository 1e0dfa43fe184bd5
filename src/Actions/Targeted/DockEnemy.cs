/*
 * Runs a targeted action from an owner character against enemy characters. The before step looks
 * at enemies that are neither frozen nor docked: shielded ones only play a defence animation, and
 * the rest are marked as attack targets in AvailableTargets. The coroutine waits until Targets has
 * entries. Then, with the timer paused, it handles each chosen target in order: an optional rocket
 * flight first, then the target's defence, waiting for each to finish.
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
using UnityEngine;

public class DockEnemy : TargetedAction
{
	private Character.DockingReason _reason;

	public DockEnemy(Character owner, Character.DockingReason reason)
		: base(owner)
	{
		this.UseCoroutine = true;
		this._reason = reason;
	}

	public override GameCtrl.GCResult DoActionBeforeCoroutine(GameCtrl controller)
	{
		List<Character> characters = GameController.Get().CharactersList();
		if (characters == null)
		{
			characters = GameController.Get().CharactersList();
		}
		// An empty character list means there is no target, and the coroutine will end at once.
		if (characters.Count == 0)
		{
			this.NoTargetsAvailable = true;
			return null;
		}
		for (int i = 0; i < characters.Count; i++)
		{
			if (characters[i].PlayerId != this.OwnerPlayerId && !characters[i].IsFreezed && !characters[i].IsDocked)
			{
				// A shielded enemy is never added as a target; it only plays the defence
				// animation, or its bomb variant when it holds a bomb.
				if (characters[i].HasShield)
				{
					if (!characters[i].IsFreezed && characters[i].HasBomb)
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
					characters[i].SetIsTargeted(true, "AttackTarget");
					AvailableTargets.Add(characters[i]);
				}
			}
		}
		// True when every eligible enemy was shielded or when none were eligible.
		NoTargetsAvailable = (AvailableTargets.Count == 0);
		return null;
	}

	public override IEnumerator DoActionCoroutine(GameCtrl controller)
	{
		if (NoTargetsAvailable)
		{
			yield break;
		}
		// WaitingForTargets stays set while Targets is null or empty. The wait ends early if
		// NoTargetsAvailable becomes true in the meantime.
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
		GameController gc = controller as GameController;
		gc.PauseTimer();
		Character character = null;
		// The targets are consumed from a copy, so removing handled entries leaves Targets itself
		// unchanged.
		List<Unit> targetsCopy = new List<Unit>();
		int i = 0;
		while (i < Targets.Count)
		{
			targetsCopy.Add(Targets[i]);
			i++;
		}
		while (targetsCopy.Count > 0)
		{
			character = targetsCopy[0] as Character;
			// The rocket path has six points: the owner, a point 2.5 above it with up to 1 unit of
			// sideways offset, two random points near the owner, one near the target, and a final
			// point 0.3 above the target. The integer Random.Range(1, 3) gives a height offset of
			// 1 or 2.
			if (_reason == Character.DockingReason.POWERUP_ROCKET)
			{
				List<Vector3> pathPoints = new List<Vector3>();
				GameObject goeEffectObj = null;
				GOE.GOEffect effectScript = null;
				pathPoints.Add(Owner.transform.position);
				pathPoints.Add(new Vector3(Owner.transform.position.x + UnityEngine.Random.Range(0f, 1f), Owner.transform.position.y + 2.5f, Owner.transform.position.z + UnityEngine.Random.Range(0f, 1f)));
				pathPoints.Add(new Vector3(Owner.transform.position.x + UnityEngine.Random.Range(0.5f, 2f), Owner.transform.position.y + (float)UnityEngine.Random.Range(1, 3), Owner.transform.position.z + UnityEngine.Random.Range(0.5f, 2f)));
				pathPoints.Add(new Vector3(Owner.transform.position.x + UnityEngine.Random.Range(0.5f, 2f), Owner.transform.position.y + (float)UnityEngine.Random.Range(1, 3), Owner.transform.position.z + UnityEngine.Random.Range(0.5f, 2f)));
				pathPoints.Add(new Vector3(character.transform.position.x + UnityEngine.Random.Range(0.5f, 2f), character.transform.position.y + (float)UnityEngine.Random.Range(1, 3), character.transform.position.z + UnityEngine.Random.Range(0.5f, 2f)));
				pathPoints.Add(new Vector3(character.transform.position.x, character.transform.position.y + 0.3f, character.transform.position.z));
				GOE.FireBall.Data data = new GOE.FireBall.Data(pathPoints, 0f, iTween.EaseType.easeInSine);
				StartGOEffect startEffect = new StartGOEffect("GOE_Rocket", Owner.transform.parent, Vector3.zero, data);
				// The rocket is pushed with no coroutine, and this coroutine polls the effect
				// itself.
				startEffect.ExecuteImmediately = true;
				startEffect.UseCoroutine = false;
				GameCtrl.Push(startEffect);
				// Result is set when StartGOEffect is constructed, so the effect object can be
				// read right after the push.
				goeEffectObj = (startEffect.Result as StartGOEffectResult).EffectObject;
				effectScript = goeEffectObj.GetComponent<GOE.GOEffect>();
				while (effectScript.InProgress)
				{
					yield return null;
				}
			}
			// The next target is handled only after this target's defence has finished.
			character.StartDefence(Owner, "Defence_0");
			while (character.DefenceInProgress)
			{
				yield return null;
			}
			targetsCopy.RemoveAt(0);
		}
		gc.UnpauseTimer();
		yield break;
	}

	public override GameCtrl.GCResult DoActionAfterCoroutine(GameCtrl controller)
	{
		return null;
	}
}
}
