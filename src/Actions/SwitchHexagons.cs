/*
 * Swaps two hexagons on the board. They exchange world positions, spawn-point flag and player id,
 * their units are moved, and neighbor links are rebuilt for both hexagons and their former
 * neighbors. If no second hexagon is given, a normal free one is taken from the playground when
 * the action runs. Both constructors mark the action ExecuteImmediately.
 */
namespace Actions
{
using System.Collections.Generic;
using Common;
using valdetix;
using Playground.Hexagons;
using UnityEngine;
using Units;

public class SwitchHexagons : GameCtrl.GCAction
{
	private bool _attachementsIncluded;

	private Hexagon _hexA;

	private Hexagon _hexB;

	public SwitchHexagons(Hexagon hexA, Hexagon hexB, bool attachementsIncluded)
	{
		this.ExecuteImmediately = true;
		this._attachementsIncluded = attachementsIncluded;
		this._hexA = hexA;
		this._hexB = hexB;
	}

	public SwitchHexagons(Hexagon hexA, bool attachementsIncluded)
	{
		this.ExecuteImmediately = true;
		this._attachementsIncluded = attachementsIncluded;
		this._hexA = hexA;
		this._hexB = null;
	}

	public override GameCtrl.GCResult DoActionBeforeCoroutine(GameCtrl controller)
	{
		if (this._hexB == null)
		{
			// The second hexagon is chosen at run time, not at construction.
			this._hexB = GameController.Get().Playground.GetNormalFreeHexagon(true, false);
		}
		List<Hexagon> oldNeighbors = new List<Hexagon>();
		bool isSpawnPoint = this._hexA.Definition.IsSpawnPoint;
		int playerId = this._hexA.Definition.PlayerId;
		// The spawn flag and player id are exchanged along with the position, so they stay with
		// the board location.
		this._hexA.Definition.IsSpawnPoint = this._hexB.Definition.IsSpawnPoint;
		this._hexA.Definition.PlayerId = this._hexB.Definition.PlayerId;
		this._hexB.Definition.IsSpawnPoint = isSpawnPoint;
		this._hexB.Definition.PlayerId = playerId;
		for (int i = 0; i < this._hexB.NeighborsHexagons.Count; i++)
		{
			oldNeighbors.Add(this._hexB.NeighborsHexagons[i]);
		}
		for (int j = 0; j < this._hexA.NeighborsHexagons.Count; j++)
		{
			oldNeighbors.Add(this._hexA.NeighborsHexagons[j]);
		}
		Vector3 position = this._hexB.transform.position;
		this._hexB.transform.position = this._hexA.transform.position;
		this._hexA.transform.position = position;
		// With attachments included, each hexagon's units are placed on it again at its new
		// position, so they travel with it. Otherwise the units change hexagons so they stay where
		// they stood. For example, unit u on A moves to B, which now sits at A's old spot.
		if (this._attachementsIncluded)
		{
			for (int k = 0; k < this._hexA.AttachedUnits.Count; k++)
			{
				this._hexA.AttachedUnits[k].MoveToHexagon(this._hexA, true);
			}
			for (int l = 0; l < this._hexB.AttachedUnits.Count; l++)
			{
				this._hexB.AttachedUnits[l].MoveToHexagon(this._hexB, true);
			}
		}
		else
		{
			// Both lists are copied before any unit moves, so each loop works only on the units
			// that were on that hexagon before the switch.
			List<Unit> unitsOfA = this.CreateCopyOfAttachementsList(this._hexA.AttachedUnits);
			List<Unit> unitsOfB = this.CreateCopyOfAttachementsList(this._hexB.AttachedUnits);
			for (int m = 0; m < unitsOfA.Count; m++)
			{
				unitsOfA[m].MoveToHexagon(this._hexB, true);
			}
			for (int n = 0; n < unitsOfB.Count; n++)
			{
				unitsOfB[n].MoveToHexagon(this._hexA, true);
			}
		}
		// Hexagons that were next to either old position refresh first, then the two swapped
		// hexagons.
		for (int i = 0; i < oldNeighbors.Count; i++)
		{
			oldNeighbors[i].FindNeighbors();
		}
		this._hexA.FindNeighbors();
		this._hexB.FindNeighbors();
		return null;
	}

	/// <summary>
	/// Makes a shallow copy: a new list with the same unit references.
	/// </summary>
	private List<Unit> CreateCopyOfAttachementsList(List<Unit> origin)
	{
		List<Unit> copy = new List<Unit>();
		for (int i = 0; i < origin.Count; i++)
		{
			copy.Add(origin[i]);
		}
		return copy;
	}
}
}
