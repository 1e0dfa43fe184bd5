/*
 * Touch-manager selectable exposing an Inspector-assigned owner GameObject, which is used to look
 * up its Character or Hexagon.
 */
using UnityEngine;
using valdetix.TouchManager;

namespace Touches
{
	public class Selectable : valdetix.TouchManager.Selectable
	{
		[SerializeField] private GameObject _owner;

		public GameObject Owner { get { return _owner; } }
	}
}
