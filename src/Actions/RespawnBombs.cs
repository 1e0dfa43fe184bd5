/*
 * Goes through the direct children of the game's bomb container and calls Respawn on each one
 * whose Bomb component is marked PreparedForRespawn. Children without a Bomb are skipped.
 */
namespace Actions
{
using Common;
using valdetix;
using Units.Collectables;
using UnityEngine;

public class RespawnBombs : GameCtrl.GCAction
{
	public override GameCtrl.GCResult DoActionBeforeCoroutine(GameCtrl controller)
	{
		GameObject bombsContainer = GameController.Get().BombsContainer;
		for (int i = 0; i < bombsContainer.transform.childCount; i++)
		{
			Bomb bomb = bombsContainer.transform.GetChild(i).GetComponent<Bomb>();
			if (bomb != null && bomb.PreparedForRespawn)
			{
				bomb.Respawn();
			}
		}
		return null;
	}
}
}
