/*
 * Builds one hexagon at each grandchild of Locators, with a prefab picked at random from
 * PrefabsForGenerate for each position, and returns their Hexagon components in creation order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Playground.AreaGenerators {
	
	public class DiamondGenerator : Generator {
		public List<GameObject> PrefabsForGenerate;

		override protected List<Hexagons.Hexagon> CreateHexagons() {
			List<Hexagons.Hexagon> hexagonScripts = new List<Hexagons.Hexagon>();
			for (int i = 0; i < Locators.transform.childCount; i++) {
				for (int j = 0; j < Locators.transform.GetChild(i).transform.childCount; j++) {
					GameObject newHex = CreateHexagon(
						GetRandomPrefab(), 
						Locators.transform.GetChild(i).transform.GetChild(j).transform.position,
						HexagonsContainer.transform
					);
					hexagonScripts.Add(newHex.GetComponent<Hexagons.Hexagon>());
				}
				
			}

			return hexagonScripts;
		}

		private GameObject GetRandomPrefab () {

			// The int overload of Random.Range excludes its upper bound, so any index from 0 to
			// Count - 1 can be picked.
			return PrefabsForGenerate[UnityEngine.Random.Range(0, PrefabsForGenerate.Count)];
		}
	}
}
