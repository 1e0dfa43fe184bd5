/*
 * Queues a bomb detonation for a character and a hexagon only when the hexagon is a HexDetonator
 * owned by the character's player and the character carries a bomb. Any other combination pushes
 * nothing, and the step always returns null.
 */
using UnityEngine;
using valdetix; using static valdetix.GameCtrl;
using Common;

using Playground.Hexagons;
using Units.Characters;
using Actions;
using Actions.Targeted;

namespace Actions
{
	public class TryToDetonateBomb : GCAction
	{
		private Hexagon _hexagon;
		private Character _character;
		public TryToDetonateBomb(Character character, Hexagon hexagon) 
		{
			this._character = character;
			this._hexagon = hexagon;
		}
	
		override public GCResult DoActionBeforeCoroutine (GameCtrl controller) 
		{
			HexDetonator detonator = _hexagon as HexDetonator;

			if (detonator != null && _hexagon.Definition.PlayerId == _character.PlayerId && _character.HasBomb) 
			{
				GameCtrl.Push(new DetonateBombOnHexagon(_character, detonator));
			}

			return null;

		}
	}
}
