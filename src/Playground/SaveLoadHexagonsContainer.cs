/*
 * Keeps Inspector-serialized records of detonators (each with a castle id) and of bombs (each with
 * a hexagon and player id), plus lookup helpers over scene objects. The helpers find the closest
 * dock hexagon belonging to a character's player, the castle owned by a player id, and the Bomb
 * components placed under a fixed scene container. Save and Load have empty bodies.
 */
using UnityEngine;
using Playground.Hexagons;
using Units;
using Units.Characters;
using Units.Collectables;
using valdetix;
using System.Collections.Generic;

namespace Playground
{
	public class SaveLoadHexagonsContainer : MonoBehaviourExtend
	{
		[System.Serializable]
		public class DetonatorData
		{
			public HexDetonator HexDetonator;
			/// <summary>
			/// Defaults to -1 when no castle id is assigned in the Inspector.
			/// </summary>
			public int TargetedCastleId = -1;
		}
		
		[System.Serializable]
		public class BombData
		{
			public Hexagon Hexagon;
			public int PlayerId = -1;
		}
		
		[SerializeField] private List<SaveLoadHexagonsContainer.DetonatorData> _detonators;
		[SerializeField] private List<SaveLoadHexagonsContainer.BombData> _bombs;

		public void Save()
		{
		}
		
		public void Load()
		{
		}
		
		/// <summary>
		/// Linear scan that keeps the closest DOCK hexagon whose PlayerId matches the character's.
		/// Because the comparison is strict, a tie keeps the first one found. Returns null for an
		/// empty array or when no dock matches.
		/// </summary>
		private Hexagon FindNearestDock(Character character, Hexagon[] hexagons)
		{
			Hexagon nearest = null;
			float dist = float.MaxValue;
			
			for (int i = 0; i < hexagons.Length; i++)
			{
				if (hexagons[i].Definition.HexagonType == Hexagon.HexagonType.DOCK &&
					hexagons[i].Definition.PlayerId == character.PlayerId)
				{
					float newDist = Vector3.Distance(character.transform.position, hexagons[i].transform.position);
					if (newDist < dist)
					{
						dist = newDist;
						nearest = hexagons[i];
					}
				}
			}
				
			return nearest;
		}

		/// <summary>
		/// Returns the first castle whose PlayerId matches, or null when none does.
		/// </summary>
		private Castle FindCastle(Castle[] castles, int playerId)
		{
			for (int i = 0; i < castles.Length; i++)
			{
				if (castles[i].PlayerId == playerId)
				{
					return castles[i];
				}
			}
			
			return null;
		}
		
		private List<Bomb> Bombs()
		{
			List<Bomb> listToReturn = new List<Bomb>();
			// GameObject.Find resolves this path by hierarchy, and each direct child adds its Bomb
			// component in child order, which is null for a child without one.
			GameObject bombsContainer = GameObject.Find("GObjects/Bombs");
			for (int i = 0; i < bombsContainer.transform.childCount; i++)
			{
				listToReturn.Add(bombsContainer.transform.GetChild(i).GetComponent<Bomb>());
			}
			
			return listToReturn;
		}
	}
	
}
