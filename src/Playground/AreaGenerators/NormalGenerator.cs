/*
 * Places the single PrefabForGenerate at every grandchild position under Locators, going group by
 * group, and returns the new hexagons' Hexagon components in that order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Playground.AreaGenerators {

	public class NormalGenerator : Generator {
		public GameObject PrefabForGenerate;

		override protected List<Hexagons.Hexagon> CreateHexagons() {
			List<Hexagons.Hexagon> hexagonScripts = new List<Hexagons.Hexagon>();
			for (int i = 0; i < Locators.transform.childCount; i++) {
				for (int j = 0; j < Locators.transform.GetChild(i).transform.childCount; j++) {
					GameObject newHex = CreateHexagon(
						PrefabForGenerate, 
						Locators.transform.GetChild(i).transform.GetChild(j).transform.position,
						HexagonsContainer.transform);
					hexagonScripts.Add(newHex.GetComponent<Hexagons.Hexagon>());
				}
			}

			return hexagonScripts;
		}
	}
}
