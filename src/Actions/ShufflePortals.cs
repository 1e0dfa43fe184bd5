/*
 * Moves every portal hexagon to a new place on the board. Each portal is swapped with a random
 * normal free hexagon: the two exchange world positions, spawn-point flag and player id. Neighbor
 * links are then rebuilt for both hexagons and for every hexagon that was next to them. The
 * constructor marks the action ExecuteImmediately.
 */
namespace Actions
{
using System.Collections.Generic;
using Common;
using valdetix;
using Playground.Hexagons;
using UnityEngine;

public class ShufflePortals : GameCtrl.GCAction
{
	public ShufflePortals()
	{
		this.ExecuteImmediately = true;
	}

	public override GameCtrl.GCResult DoActionBeforeCoroutine(GameCtrl controller)
	{
		List<Hexagon> hexagons = GameController.HexagonScripts();
		List<HexPortal> portals = new List<HexPortal>();
		for (int i = 0; i < hexagons.Count; i++)
		{
			if (hexagons[i].Definition.HexagonType == Hexagon.HexagonType.PORTAL)
			{
				portals.Add(hexagons[i] as HexPortal);
			}
		}
		Hexagon hexagon = null;
		// The list is never cleared, so each pass also refreshes hexagons collected in earlier
		// passes.
		List<Hexagon> oldNeighbors = new List<Hexagon>();
		Vector3 previousPortalSpot = Vector3.zero;
		for (int j = 0; j < portals.Count; j++)
		{
			hexagon = GameController.RandomizedNormalFreeHexagon(true, false);
			if (hexagon == null)
			{
				// With no free hexagon the action stops; portals already swapped keep their new
				// places.
				return null;
			}
			int tries = 0;
			// Up to 10 re-rolls keep the new spot at least 4 units from where the previous portal
			// was just placed. After 10 tries the last roll is used even if it is closer. For the
			// first portal the distance is measured from the origin.
			while (Vector3.Distance(hexagon.transform.position, previousPortalSpot) < 4f && tries < 10)
			{
				hexagon = GameController.RandomizedNormalFreeHexagon(true, false);
				tries++;
			}
			bool isSpawnPoint = portals[j].Definition.IsSpawnPoint;
			int playerId = portals[j].Definition.PlayerId;
			// The spawn-point flag and player id are exchanged along with the position, so they
			// stay with the board location rather than with the moved tile.
			portals[j].Definition.IsSpawnPoint = hexagon.Definition.IsSpawnPoint;
			portals[j].Definition.PlayerId = hexagon.Definition.PlayerId;
			hexagon.Definition.IsSpawnPoint = isSpawnPoint;
			hexagon.Definition.PlayerId = playerId;
			for (int k = 0; k < hexagon.NeighborsHexagons.Count; k++)
			{
				oldNeighbors.Add(hexagon.NeighborsHexagons[k]);
			}
			for (int l = 0; l < portals[j].NeighborsHexagons.Count; l++)
			{
				oldNeighbors.Add(portals[j].NeighborsHexagons[l]);
			}
			Vector3 position = hexagon.transform.position;
			hexagon.transform.position = portals[j].transform.position;
			portals[j].transform.position = position;
			previousPortalSpot = position;
			// Neighbors are gathered before the move, so hexagons next to either old position
			// update their links; the two swapped hexagons are refreshed last.
			for (int m = 0; m < oldNeighbors.Count; m++)
			{
				oldNeighbors[m].FindNeighbors();
			}
			portals[j].FindNeighbors();
			hexagon.FindNeighbors();
		}
		return null;
	}
}
}
