namespace Actions
{
using System.Collections.Generic;
using Common;
using valdetix;
using Playground.Hexagons;
using UnityEngine;

/// <summary>
/// Swaps each portal with a random free normal hexagon. Positions, spawn flags and owner ids are
/// exchanged, and neighbours are rebuilt around both spots.
/// </summary>
public class ShufflePortals : GameCtrl.GCAction
{
	public ShufflePortals()
	{
		this.ExecuteImmediately = true;
	}

	public override GameCtrl.GCResult DoActionBeforeCoroutine(GameCtrl controller)
	{
		List<Hexagon> list = GameController.HexagonScripts();
		List<HexPortal> list2 = new List<HexPortal>();
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].Definition.HexagonType == Hexagon.HexagonType.PORTAL)
			{
				list2.Add(list[i] as HexPortal);
			}
		}
		Hexagon hexagon = null;
		List<Hexagon> list3 = new List<Hexagon>();
		Vector3 vector = Vector3.zero;
		for (int j = 0; j < list2.Count; j++)
		{
			// If no free hexagon is found, the method returns at once, and the portals already
			// swapped keep their new places.
			hexagon = GameController.RandomizedNormalFreeHexagon(true, false);
			if (hexagon == null)
			{
				return null;
			}
			int num = 0;
			// The method retries up to 10 times to keep this portal at least 4 units from the
			// previous portal's new spot. After 10 tries the last pick is used even if it is
			// closer.
			while (Vector3.Distance(hexagon.transform.position, vector) < 4f && num < 10)
			{
				hexagon = GameController.RandomizedNormalFreeHexagon(true, false);
				num++;
			}
			bool isSpawnPoint = list2[j].Definition.IsSpawnPoint;
			int playerId = list2[j].Definition.PlayerId;
			list2[j].Definition.IsSpawnPoint = hexagon.Definition.IsSpawnPoint;
			list2[j].Definition.PlayerId = hexagon.Definition.PlayerId;
			hexagon.Definition.IsSpawnPoint = isSpawnPoint;
			hexagon.Definition.PlayerId = playerId;
			// Neighbours of both old spots are collected before the move, because after it they
			// still point at the wrong hexagons.
			for (int k = 0; k < hexagon.NeighborsHexagons.Count; k++)
			{
				list3.Add(hexagon.NeighborsHexagons[k]);
			}
			for (int l = 0; l < list2[j].NeighborsHexagons.Count; l++)
			{
				list3.Add(list2[j].NeighborsHexagons[l]);
			}
			Vector3 position = hexagon.transform.position;
			hexagon.transform.position = list2[j].transform.position;
			list2[j].transform.position = position;
			vector = position;
			for (int m = 0; m < list3.Count; m++)
			{
				list3[m].FindNeighbors();
			}
			list2[j].FindNeighbors();
			hexagon.FindNeighbors();
		}
		return null;
	}
}
}
