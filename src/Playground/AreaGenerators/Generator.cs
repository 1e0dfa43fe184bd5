/*
 * Base for area generators. Create gathers the board's Hexagon components and links each one to
 * its neighbours. Subclasses only supply CreateHexagons, which builds hexagons at locator
 * positions through the shared CreateHexagon helper.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Playground.AreaGenerators {

	public abstract class Generator : valdetix.MonoBehaviourExtend {

		public GameObject Locators;
		public GameObject HexagonsContainer;

		private List<Hexagons.Hexagon> _hexagonScripts;

		abstract protected List<Hexagons.Hexagon> CreateHexagons();

		public List<Hexagons.Hexagon> Create() {
			_hexagonScripts = new List<Hexagons.Hexagon>();
			// An empty container means the board is built now; otherwise the hexagons already
			// under the container are reused as they are.
			if (HexagonsContainer.transform.childCount == 0) {
				_hexagonScripts = CreateHexagons();
			} else {
				for (int i = 0; i < HexagonsContainer.transform.childCount; i++) {
					_hexagonScripts.Add(HexagonsContainer.transform.GetChild(i).GetComponent<Hexagons.Hexagon>());
				}
			}

			InitHexagonsNeighbors(_hexagonScripts);

			return _hexagonScripts;
		}

		protected GameObject CreateHexagon(GameObject prefabObj, Vector3 position, Transform parent) {
			GameObject hex = Instantiate(prefabObj);

			hex.transform.position = position;
			hex.transform.parent = HexagonsContainer.transform;

			return hex;
		}

		private void InitHexagonsNeighbors(List<Hexagons.Hexagon> hexagonScripts) {
			for (int i = 0; i < hexagonScripts.Count; i++) {
				// Each hexagon receives the full list to pick its neighbours from.
				hexagonScripts[i].FindNeighbors(hexagonScripts);
			}
		}
	}
}
