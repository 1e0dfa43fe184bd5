/*
 * Builds a visual effect from a prefab under Resources/Prefabs/GOEffects while the action is being
 * constructed and keeps it inactive. The effect is activated and started when the action runs, and
 * the coroutine then waits until the effect is no longer in progress. The effect's own
 * WaitingForEnd and ExecuteImmediately settings are copied onto the action. Subclasses can stop
 * creation through CreateConditions, and the created object is exposed as a StartGOEffectResult.
 */
namespace Actions
{
using System.Collections;
using Common;
using GOE;
using valdetix;
using valdetix.Utils;
using UnityEngine;
using Object = UnityEngine.Object;

public class StartGOEffect : GameCtrl.GCAction
{
	private GameObject _effectObj;

	private GOEffect _effectScript;

	protected GOEffect EffectScript
	{
		get
		{
			return _effectScript;
		}
	}

	public StartGOEffect()
	{
	}

	/// <summary>
	/// The effect is created here and not when the action runs, so Result can be read as soon as
	/// the action has been constructed.
	/// </summary>
	public StartGOEffect(string effectPrefabName, Transform parent, Vector3 localPosition, GOEffect.EffectData data)
	{
		CreateEffect(effectPrefabName, parent, localPosition, data);
		// If creation was stopped or the effect was dropped for the current level, the action
		// keeps its default flags.
		if (!(_effectScript == null))
		{
			base.UseCoroutine = _effectScript.WaitingForEnd;
			base.ExecuteImmediately = _effectScript.ExecuteImmediately;
		}
	}

	public StartGOEffect(string effectPrefabName, Transform parent, Vector3 localPosition)
	{
		CreateEffect(effectPrefabName, parent, localPosition, null);
		if (!(_effectScript == null))
		{
			base.UseCoroutine = _effectScript.WaitingForEnd;
			base.ExecuteImmediately = _effectScript.ExecuteImmediately;
		}
	}

	public StartGOEffect(string effectPrefabName, Transform parent)
	{
		CreateEffect(effectPrefabName, parent, Vector3.zero, null);
		if (!(_effectScript == null))
		{
			base.UseCoroutine = _effectScript.WaitingForEnd;
			base.ExecuteImmediately = _effectScript.ExecuteImmediately;
		}
	}

	public override GameCtrl.GCResult DoActionBeforeCoroutine(GameCtrl controller)
	{
		StartEffect();
		return null;
	}

	public override IEnumerator DoActionCoroutine(GameCtrl controller)
	{
		// Also ends at once when there is no effect script.
		while (_effectScript != null && _effectScript.InProgress)
		{
			yield return null;
		}
		yield break;
	}

	protected virtual bool CreateConditions()
	{
		return true;
	}

	protected void CreateEffect(string effectPrefabName, Transform parent, Vector3 position, GOEffect.EffectData data)
	{
		if (!CreateConditions())
		{
			return;
		}
		Object original = Resources.Load("Prefabs/GOEffects/" + effectPrefabName);
		// A missing prefab falls back to GOE_missing, and the requested name is logged.
		if (original == null)
		{
			original = Resources.Load("Prefabs/GOEffects/GOE_missing");
			Debug.Log("Actions.StartGOEffect.CreateEffect(...) - effect not found!!! (" + effectPrefabName + ")");
		}
		_effectObj = (GameObject)Object.Instantiate(original);
		_effectObj.transform.parent = parent;
		_effectObj.transform.localPosition = position;
		// The effect stays inactive until StartEffect runs, so nothing plays while the action
		// waits in the queue.
		_effectObj.SetActive(false);
		valdetix.Utils.Tools.RemoveCloneFromName(_effectObj);
		_effectScript = _effectObj.GetComponent<GOEffect>();
		_effectScript.ApplyEffectData(data);
		if (GameController.Get() != null)
		{
			int actualLevelId = GameController.Get().ActualLevelId;
			// The effect is kept only inside its LevelsInterval. For example, with MIN 3 and MAX
			// 7, level 8 destroys it, StartEffect does nothing and the coroutine ends at once.
			if (actualLevelId < _effectScript.LevelsInterval.MIN || actualLevelId > _effectScript.LevelsInterval.MAX)
			{
				Object.Destroy(_effectObj);
				_effectObj = null;
				_effectScript = null;
			}
		}
		// The result is set whenever creation went ahead; EffectObject is null if the effect was
		// dropped for the level.
		StartGOEffectResult result = new StartGOEffectResult(_effectObj);
		base.Result = result;
	}

	private void StartEffect()
	{
		if (!(_effectObj == null))
		{
			_effectObj.SetActive(true);
			_effectScript.StartEffect();
		}
	}
}
}
