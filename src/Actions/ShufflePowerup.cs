/*
 * Moves the given powerup to a normal free hexagon taken from the playground by pushing a
 * MoveUnitToHexagon action. Its coroutine and after-coroutine steps do nothing.
 */
namespace Actions
{
using System.Collections;
using Common;
using valdetix;
using Playground.Hexagons;
using Units.Collectables;

public class ShufflePowerup : GameCtrl.GCAction
{
	private Powerup _powerup;

	public ShufflePowerup(Powerup powerup)
	{
		_powerup = powerup;
		UseCoroutine = false;
	}

	public override GameCtrl.GCResult DoActionBeforeCoroutine(GameCtrl controller)
	{
		Hexagon hexagonScript = GameController.Get().Playground.GetNormalFreeHexagon(false, true);
		MoveUnitToHexagon action = new MoveUnitToHexagon(_powerup, hexagonScript, null, false);
		GameCtrl.Push(action);
		return null;
	}

	public override IEnumerator DoActionCoroutine(GameCtrl controller)
	{
		yield break;
	}

	public override GameCtrl.GCResult DoActionAfterCoroutine(GameCtrl controller)
	{
		return null;
	}
}
}
