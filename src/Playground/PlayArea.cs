/*
 * Holds the generated hexagon board and answers queries about it: random portals, free or spawn
 * hexagons, selected and targeted hexagons, the nearest hexagon of a type, and the mechanisms
 * placed under it. Awake builds the board through the Generator component on the same object, and
 * most instance queries read that list, so they need Awake to have run. FindRandomPortal and
 * GetNormalFreeHexagon read GameController.HexagonScripts() instead. Path finding builds a graph
 * keyed by list-index strings, hands it to the valdetix shortest-path helper and maps the
 * resulting ids back to hexagons. RotateAllArrowsCoroutine turns each awake arrow hexagon to a
 * random or forced direction and waits for them to settle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Playground.Hexagons;
using Units.Characters;
using Playground.AreaGenerators;
using Common;
using valdetix;

namespace Playground
{
	public class PlayArea : GObject
	{
		private List<Hexagon> _hexagonScripts;

		private Generator _areaGenerator;
		
		public List<Hexagon> HexagonScripts {
			get {
				return _hexagonScripts;
			}
		}

		public Generator Generator {
			get {
				return _areaGenerator;
			}
		}

		public enum IslandSize
		{
			SMALL  = 0,
			MEDIUM = 1,
			LARGE  = 2
		}
		
		public enum IslandType
		{
			GREEN  = 0,
			ICE    = 1,
			VOLCANO  = 2
		}
		
		/// <summary>
		/// Picks uniformly among portal hexagons other than ignoredHexagon, and returns null when
		/// there are none. The integer Random.Range excludes its upper bound, so every index from 0
		/// to Count-1 can be drawn.
		/// </summary>
		public Hexagon FindRandomPortal(Hexagon ignoredHexagon)
		{
			List<Hexagon> hexagons = GameController.HexagonScripts();

			List<HexPortal> portals = new List<HexPortal> ();

			for (int i = 0; i < hexagons.Count; i++) {
				if (hexagons[i].Definition.HexagonType == Hexagon.HexagonType.PORTAL && ignoredHexagon != hexagons[i]) {
					portals.Add(hexagons[i] as HexPortal);
				}
			}

			if (portals.Count > 0) {
				return portals[Random.Range(0, portals.Count)];
			}
			
			return null;
		}

		/// <summary>
		/// Linear scan for the closest hexagon by straight-line distance. When ignoreWithAttachment
		/// is false, hexagons carrying units are skipped; when it is true they count.
		/// HexagonType.ALL matches any type. On a tie the earlier hexagon is kept because the
		/// comparison is strict, and an empty or fully filtered list returns null.
		/// </summary>
		public static Hexagon GetNearestHexagon(List<Hexagon> hexagons, Vector3 position, Hexagon.HexagonType type, bool ignoreWithAttachment)
		{
			Hexagon nearestHexagon = null;
			float nearestDistance = float.MaxValue;
			float distance = 0.0f;

			for (int i = 0; i < hexagons.Count; i++) {

				if (!ignoreWithAttachment && null != hexagons[i].AttachedUnits && hexagons[i].AttachedUnits.Count > 0) {
					continue;
				}
				if (type != Hexagon.HexagonType.ALL && type != hexagons[i].Definition.HexagonType) {
					continue;
				}

				distance = Vector3.Distance(position, hexagons[i].gameObject.transform.position);
				if (distance < nearestDistance) {
					nearestDistance = distance;
					nearestHexagon = hexagons[i];
				}
			}

			return nearestHexagon;
		}

		public class ShortestPathNode : valdetix.Utils.ShortestPath.Node
		{
			public Hexagon Hexagon;
		}

		/// <summary>
		/// Clears hexagonsMap and refills it so that key "i" holds hexagons[i]. Each node gets that
		/// same index as its name, so node names and map keys line up.
		/// </summary>
		public static List<valdetix.Utils.ShortestPath.Node> CreateGraph(Hexagon startingHexagon, List<Hexagon> hexagons, ref Dictionary<string, Hexagon> hexagonsMap)
		{
			List<valdetix.Utils.ShortestPath.Node> graph = new List<valdetix.Utils.ShortestPath.Node>();

			hexagonsMap.Clear();
			for (int i = 0; i < hexagons.Count; i++) {
				hexagonsMap.Add(string.Empty + i, hexagons[i]);
			}

			for (int i = 0; i < hexagons.Count; i++) {
				graph.Add(CreateGraphRecord(startingHexagon, i, hexagons, hexagonsMap));
			}

			return graph;
		}

		/// <summary>
		/// Lists every hexagon that IsNeighbor reports for this node, each with a one-step path
		/// holding only that neighbor's id; startingHexagon is not read here.
		/// </summary>
		public static valdetix.Utils.ShortestPath.Node CreateGraphRecord(Hexagon startingHexagon, int index, List<Hexagon> hexagons, Dictionary<string, Hexagon> hexagonsMap)
		{
			Hexagon nodeHexagon = hexagons[index];

			ShortestPathNode node = new ShortestPathNode();
			node.name = string.Empty + index;
			node.Hexagon = nodeHexagon;
			
			Dictionary<string, List<string>> distanceDict  = new Dictionary<string, List<string>>();

			for (int i = 0; i < hexagons.Count; i++) {
				if (nodeHexagon.IsNeighbor(hexagons[i])) {
					string id = GetKeyFromShortestPathHexagonsMap(hexagons[i], hexagonsMap);
					distanceDict.Add(string.Empty + id, new List<string>() { id });
				}
			}

			node.distanceDict = distanceDict;

			return node;
		}

		/// <summary>
		/// startingHexagon is placed first, so its key is always "0". If the target is not in the
		/// list or cannot be reached, the path is empty.
		/// </summary>
		public static List<Hexagon> GetHexagonsShortestPath(Hexagon startingHexagon, Hexagon targetHexagon, List<Hexagon> availableHexagons)
		{
			List<Hexagon> hexagons = new List<Hexagon>();
			hexagons.Add(startingHexagon);

			for (int i = 0; i < availableHexagons.Count; i++) {
				hexagons.Add(availableHexagons[i]);
			}

			Dictionary<string, Hexagon> hexagonsMap = new Dictionary<string, Hexagon>();
			List<valdetix.Utils.ShortestPath.Node> graph = CreateGraph(startingHexagon, hexagons, ref hexagonsMap);
		
			valdetix.Utils.ShortestPath.FindAllPaths (ref graph);
			
			valdetix.Utils.ShortestPath.Node startingNode = valdetix.Utils.ShortestPath.FindNodeInGraph("0", graph);
			
			string nodeKey  = GetKeyFromShortestPathHexagonsMap(targetHexagon, hexagonsMap);
			List<string> shortestPathIds  = new List<string>();

			// The path is the id list that the shortest-path helper stored under the target's key
			// in the start node.
			foreach (string key in startingNode.distanceDict.Keys) {
				if (key == nodeKey) {
					shortestPathIds = startingNode.distanceDict[key];
				}
			}

			// Removes back-and-forth steps: wherever an id reappears two places later, that id and
			// the one after it are removed. For example, ids 0, 3, 0, 5 become 0, 5, and the scan
			// repeats until no such pattern is left.
			bool needRemove = true;
			while (needRemove && shortestPathIds.Count >= 3) {
				needRemove = false;
				
				int index = -1;   
				for (int i = 0; i < shortestPathIds.Count; i++) {
					string value = string.Empty;
					if (i + 2 < shortestPathIds.Count) {
						value = shortestPathIds[i + 2];
					}
					if (shortestPathIds[i] == value) {
						needRemove = true;
						index = i;
						break;
					}
				}               
				
				if (needRemove) {
					shortestPathIds.RemoveAt(index);
					shortestPathIds.RemoveAt(index);
				}
			}
			
			List<Hexagon> hexagonPath = new List<Hexagon>();
			
			for (int i = 0; i < shortestPathIds.Count; i++) {
				hexagonPath.Add(GetValueFromShortestPathHexagonsMap (shortestPathIds [i], hexagonsMap));
			}

			return hexagonPath;
		}

		public static string GetKeyFromShortestPathHexagonsMap(Hexagon hexagon, Dictionary<string, Hexagon> hexagonsMap)
		{
			foreach (KeyValuePair<string, Hexagon> kvp in hexagonsMap) {
				if (kvp.Value == hexagon) {
					return kvp.Key;
				}
			}
			
			return string.Empty;
		}
		
		public static Hexagon GetValueFromShortestPathHexagonsMap(string key, Dictionary<string, Hexagon> hexagonsMap)
		{
			foreach (KeyValuePair<string, Hexagon> kvp in hexagonsMap) {
				if (kvp.Key == key) {
					return kvp.Value;
				}
			}
			
			return null;
		}
		
		public void DeselectAllHexagons()
		{
			for (int i = 0; i < _hexagonScripts.Count; i++) {
				if (_hexagonScripts[i].Selectable.IsSelected) {
					_hexagonScripts[i].Selectable.Deselect();
				}
			}
		}

		public void DeselectAllCharacters()
		{
			for (int i = 0; i < GameController.Get().CharactersList().Count; i++) {
				if (GameController.Get().CharactersList()[i].Selectable.IsSelected) {
					GameController.Get().CharactersList()[i].Selectable.Deselect();
				}
			}
		}
		
		/// <summary>
		/// Candidates are NORMAL, empty hexagons that are not part of a mechanism, optionally
		/// excluding spawn points. With withFreeNeighboor, at least one neighbor must also be
		/// NORMAL and empty.
		/// </summary>
		public Hexagon GetNormalFreeHexagon(bool withFreeNeighboor, bool skipSpawnPoint)
		{
			Hexagon result = null;
			List<Hexagon> hexagons = GameController.HexagonScripts();
			List<Hexagon> freeHexagons = new List<Hexagon>();
			for (int i = 0; i < hexagons.Count; i++) {
				result = hexagons[i];
				if (result.Definition.HexagonType == Hexagon.HexagonType.NORMAL && 
				    	result.AttachedUnits.Count == 0 && !result.IsPartiOfMechanism) {
					if (skipSpawnPoint && result.Definition.IsSpawnPoint) {
						continue;
					}
					if (!withFreeNeighboor) {
						freeHexagons.Add(result);
					} else {
						for (int j = 0; j < result.NeighborsHexagons.Count; j++) {
							if (result.NeighborsHexagons[j].Definition.HexagonType == Hexagon.HexagonType.NORMAL &&
							    	result.NeighborsHexagons[j].AttachedUnits.Count == 0) {
								freeHexagons.Add(result);
								break;
							}
						}
					}
				}
			}
			
			// The loop body is empty: the step draws one random candidate and then stops, and with
			// no candidates result stays null.
			result = null;
			for(; null == result && freeHexagons.Count > 0; result = freeHexagons[Random.Range(0, freeHexagons.Count)]){ }
			
			return result;
		}
		
		/// <summary>
		/// With withoutFriendCharacters, a spawn point is left out only when a Character of the
		/// same player stands on it; an enemy character does not exclude it.
		/// </summary>
		public List<Hexagon> GetSpawnPointHexagons(int playerId, bool withoutFriendCharacters)
		{
			List<Hexagon> hexagons = new List<Hexagon>();
			
			for (int i = 0; i < _hexagonScripts.Count; i++) {
				if (_hexagonScripts[i].Definition.IsSpawnPoint && _hexagonScripts[i].Definition.PlayerId == playerId) {
					if (withoutFriendCharacters) {
						Character character = (_hexagonScripts[i].AttachedUnit<Character>());
						if (null != character && character.PlayerId == playerId) {
							continue;
						}
					}
					hexagons.Add(_hexagonScripts[i]);
				}
			}
			
			return hexagons;
		}

		public List<Hexagon> GetHighlightedHexagons()
		{
			List<Hexagon> hexagons = new List<Hexagon>();

			for (int i = 0; i < _hexagonScripts.Count; i++) {
				if (_hexagonScripts[i].Selectable.IsSelected) {
					hexagons.Add(_hexagonScripts[i]);
				}
			}

			return (hexagons);
		}

		public List<Hexagon> GetTargetedHexagons()
		{
			List<Hexagon> hexagons = new List<Hexagon>();

			for (int i = 0; i < _hexagonScripts.Count; i++) {
				if (_hexagonScripts[i].GetIsTargeted()) {
					hexagons.Add(_hexagonScripts[i]);
				}
			}

			return (hexagons);
		}

		public Hexagon GetNearestHexagon(Vector3 position, Hexagon.HexagonType type, bool ignoreWithAttachment)
		{
			return GetNearestHexagon(_hexagonScripts, position, type, ignoreWithAttachment);
		}

		public void ProcessPlayerChange()
		{
			for (int i = 0; i < _hexagonScripts.Count; i++) {
				_hexagonScripts[i].ProcessPlayerChange();
			}
		}

		/// <summary>
		/// Looks only at the direct children of a child named "Mechanisms" under this object, and
		/// returns an empty list if that child is missing.
		/// </summary>
		public List<T> Mechanisms<T>() where T : Mechanisms.Mechanism {
			Transform mechanismsTransform = gameObject.transform.Find("Mechanisms");
			GameObject mechanismsContainer = null == mechanismsTransform ? null : mechanismsTransform.gameObject;
			List<T> result = new List<T>();
			if (null == mechanismsContainer) {
				return result;
			}
			
			GameObject curObj = null;
			T curTrap;
			for (int i = 0; i < mechanismsContainer.transform.childCount; i++) {
				curObj  = mechanismsContainer.transform.GetChild(i).gameObject;
				curTrap = curObj.GetComponent<T>();
				
				if (null != curTrap) {
					result.Add(curTrap);
				}
			}
			
			return result;
		}

        public IEnumerator RotateAllArrowsCoroutine(bool ignoreMoves, bool ignoreSleep, bool useForcedAngle)
        {
            // Arrows that are already sleeping are left out; the rest are marked for sleep unless
            // ignoreSleep is set.
            List<HexArrows> hexagons = new List<HexArrows>();
            HexArrows       hexArr   = null;
            for (int i = 0; i < HexagonScripts.Count; i++) {
                hexArr = HexagonScripts[i] as HexArrows;
                if (null != hexArr && !hexArr.IsSleeping) {
                    if (!ignoreSleep) {
                        hexArr.MarkForSleep();
                    }
                    hexagons.Add(hexArr);
                }
            }

            for (int i = 0; i < hexagons.Count; i++) {
                // Angles are multiples of 60 up to 5940; any that ends like 0 or 180 (modulo 360)
                // is rerolled so every arrow visibly changes direction.
                int angle = Random.Range(0, 100) * 60;
                while (angle % 360 == 180 || angle % 360 == 0) {
                    angle = Random.Range(0, 100) * 60;
                }

                if (useForcedAngle && hexagons[i].ForcedRotationAngle != -1) {
                    // The forced angle is turned into a turn relative to the current heading: with
                    // ForcedRotationAngle 90 and a current y of 30, angle becomes 240.
                    angle = hexagons[i].ForcedRotationAngle - (int)hexagons[i].transform.eulerAngles.y + 180;
                }

                hexagons[i].Rotate(angle, ignoreMoves, true);
            }

            // Waits on each arrow in turn until it no longer turns or moves, then ends after one
            // pass; arrows that start moving again later are not waited for. The check comes at
            // the end of the frame, once the arrow's own coroutine has passed from lift to turn
            // to drop.
            while (true) {
                for (int i = 0; i < hexagons.Count; i++) {
                    while (hexagons[i].IsRotating || hexagons[i].IsMoving) {
                        yield return new WaitForEndOfFrame();
                    }
                }
                break;
            }
        }

        protected override void Awake()
		{
			_areaGenerator = gameObject.GetComponent<Generator>();
			// The board is built once here; instance queries that read _hexagonScripts depend on
			// this having run.
			_hexagonScripts = _areaGenerator.Create();
		}
	} //class PlayArea
} //namespace
