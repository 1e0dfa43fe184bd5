/*
 * Base for one tutorial segment that owns a list of hexagons. Activating a segment switches its
 * hexagons on. If the energy bar is enabled, it broadcasts "SHOW_ENERGY_BAR" and resets and
 * resumes the game controller's timer; otherwise it broadcasts "HIDE_ENERGY_BAR" and pauses the
 * timer. Deactivating only hides the hexagons. IsOutOfScreen lets the carousel know when a segment
 * has fully left the view. The numbered stage subclasses add no members.
 */
using System.Collections.Generic;
using UnityEngine;
using valdetix;
using Playground.Hexagons;

using Common;

using Units.Characters;

namespace Tutorial
{
    public abstract class HowToPlay : MonoBehaviourExtend
    {
        [SerializeField, HideInInspector] private GameController _gameController;

        [HideInInspector, SerializeField] private int _id;
        public int ID { get { return _id; } }

        [SerializeField, HideInInspector] private List<Hexagon> _hexagons;

        /// <summary>
        /// Chooses between showing the energy bar with a running timer and hiding it with the timer
        /// paused.
        /// </summary>
        [SerializeField, HideInInspector] protected bool _energyBarEnabled;
        [HideInInspector, SerializeField] protected bool _movementCounterEnabled;

        public void ActivateSegment()
        {
            HexagonsActivate(true);

            if (_energyBarEnabled)
            {
                MessengerGlobal<bool>.Broadcast("SHOW_ENERGY_BAR", true);

                _gameController.ResetTimer();
                _gameController.UnpauseTimer();
            }
            else
            {
                MessengerGlobal<bool>.Broadcast("HIDE_ENERGY_BAR", true);

                _gameController.PauseTimer();
            }
        }

        public void DeactivateSegment()
        {
            HexagonsActivate(false);
        }
		
		/// <summary>
		/// Projects each hexagon's centre to screen space. A centre inside [0, width] × [0, height]
		/// counts as on screen, so a hexagon with only its edge visible counts as off. An empty
		/// list returns true.
		/// </summary>
		public bool IsOutOfScreen()
		{
			Camera camera = GameController.GameCamera();
			
			Vector2 screenPosition = Vector2.zero;
			for (int i = 0; i < _hexagons.Count; i++)
			{
				screenPosition = camera.WorldToScreenPoint(_hexagons[i].transform.position);
				
				if (screenPosition.x >= 0 && screenPosition.x <= Screen.width && screenPosition.y >= 0 && screenPosition.y <= Screen.height)
				{
					return false;
				}
			}
			return true;
		}
		
		private void HexagonsActivate(bool value)
		{
			for (int i = 0; i < _hexagons.Count; i++)
			{
				_hexagons[i].gameObject.SetActive(value);
			}
		}
    }

    public class HowToStage_0 : HowToPlay
    {
		
	}

    public class HowToStage_1 : HowToPlay
    {
		
	}

    public class HowToStage_2 : HowToPlay
    {
		
	}

    public class HowToStage_3 : HowToPlay
    {
    }

    public class HowToStage_4 : HowToPlay
    {
    }
}
