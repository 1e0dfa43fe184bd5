/*
 * Calls Reset on the game controller and then loads the scene with the build index given to the
 * constructor.
 */
namespace Actions
{
using Common;
using valdetix;
using UnityEngine;

public class RestartScene : GameCtrl.GCAction
{
	private int _sceneId;

	public RestartScene(int sceneId)
	{
		this._sceneId = sceneId;
	}

	public override GameCtrl.GCResult DoActionBeforeCoroutine(GameCtrl controller)
	{
		GameController.Get().Reset();
		Application.LoadLevel(this._sceneId);
		return null;
	}
}
}
