/*
 * Starts the UI clouds through the game controller with the given delay. Its coroutine then polls
 * the clouds controller once per frame until that controller is no longer in progress.
 */
namespace Actions
{
using System.Collections;
using Common;
using valdetix;
using UI;

public class ShowUIClouds : GameCtrl.GCAction
{
	private float _delay;

	public ShowUIClouds(float delay)
	{
		this._delay = delay;
	}

	public override GameCtrl.GCResult DoActionBeforeCoroutine(GameCtrl controller)
	{
		(controller as GameController).ShowUIClouds(this._delay);
		return null;
	}

	public override IEnumerator DoActionCoroutine(GameCtrl controller)
	{
		CloudsUICtrl cloudsCtrl = (controller as GameController).CloudsCtrl;
		while (cloudsCtrl.InProgress)
		{
			yield return null;
		}
		yield break;
	}
}
}
