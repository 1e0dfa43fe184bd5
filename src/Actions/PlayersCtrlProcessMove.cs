/*
 * Asks the game's PlayersController to process the move and passes on whether the turn ended
 * because time ran out.
 */
namespace Actions
{
using Common;
using valdetix;

public class PlayersCtrlProcessMove : valdetix.GameCtrl.GCAction
{
	public bool TimeIsUp = false;

	public override GameCtrl.GCResult DoActionBeforeCoroutine(GameCtrl controller)
	{
		(controller as GameController).PlayersController.ProcessMove(this.TimeIsUp);
		return null;
	}
}
}
