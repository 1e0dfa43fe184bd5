/*
 * Holds the effect object created by StartGOEffect; it is null when the effect was dropped for the
 * current level.
 */
namespace Actions
{
using UnityEngine;

public class StartGOEffectResult : valdetix.GameCtrl.GCResult
{
	private GameObject _effectObject;

	public GameObject EffectObject
	{
		get
		{
			return _effectObject;
		}
	}

	public StartGOEffectResult(GameObject effectObject)
	{
		this._effectObject = effectObject;
	}
}
}
