/*
 * Plays a sound effect by creating a GOE_SFX_ prefab under the GObjects/Sfx object. Creation can
 * be skipped when an object with the same name is already there.
 */
namespace Actions
{
using UnityEngine;

public class StartSfx : StartGOEffect
{
	private string _effectName;

	private bool _skipIfAlreadyExists;

	public StartSfx(string effectPrefabName)
		: base("Sfx/GOE_SFX_" + effectPrefabName, GameObject.Find("GObjects/Sfx").transform)
	{
		// The base constructor has already run CreateEffect; with _skipIfAlreadyExists still
		// false, CreateConditions returned true without reading the name.
		this._effectName = effectPrefabName;
	}

	public StartSfx(string effectPrefabName, bool skipIfAlreadyExists)
	{
		// The flag and the name must be set before CreateEffect, because CreateConditions reads
		// both of them during that call.
		this._skipIfAlreadyExists = skipIfAlreadyExists;
		this._effectName = effectPrefabName;
		base.CreateEffect("Sfx/GOE_SFX_" + effectPrefabName, GameObject.Find("GObjects/Sfx").transform, Vector3.zero, null);
		if (!(base.EffectScript == null))
		{
			base.UseCoroutine = base.EffectScript.WaitingForEnd;
			base.ExecuteImmediately = base.EffectScript.ExecuteImmediately;
		}
	}

	protected override bool CreateConditions()
	{
		// Checks the same hierarchy path the new effect object would take under GObjects/Sfx.
		if (_skipIfAlreadyExists && GameObject.Find("GObjects/Sfx/GOE_SFX_" + _effectName))
		{
			return false;
		}
		return true;
	}
}
}
