/*
 * Counts down the hits a player can take: SetHitsCount sets the count, each INGAME_PLAYER_SCORED
 * message for this bar's player removes one, and reaching zero broadcasts INGAME_HEALTH_BAR_EMPTY
 * with the player id.
 */
using UnityEngine;
using UI;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UI
{
	public class HealthBar : valdetix.MonoBehaviourExtend 
	{
		public enum Mode
		{
			FROM_LEFT_TO_RIGHT,
			FROM_RIGHT_TO_LEFT
		}

		[SerializeField]
		private int 							_playerId;

		[SerializeField]
		private GameObject 						_segmentsContainer;

		[SerializeField]
		private Mode							_mode;

		[SerializeField]
		private bool 							_justOneShot;

		private bool							_started;

		private List<Image>						_segments;

		private int 							_actualCount;

		public int PlayerId
		{
			get { return _playerId; }
		}

		public void SetHitsCount(int count)
		{
			_actualCount = count;
		}

		////////////////////////////////////////////////////////////
		//	Init
		//////////////////////////////////////////////////////////

		private void Start()
		{
			_segments = new List<Image>();

			for(int i = 0; i < _segmentsContainer.transform.childCount; i++)
			{
				_segments.Add(_segmentsContainer.transform.GetChild(i).GetComponent<Image>());
			}

			MessengerGlobal<int>.AddListener("INGAME_PLAYER_SCORED", PlayerScored);

			_started = true;
		}

		private void OnDestroy()
		{
			// _started guards the removal for an object destroyed before Start ran.
			if( _started )
				MessengerGlobal<int>.RemoveListener("INGAME_PLAYER_SCORED", PlayerScored);
		}

		////////////////////////////////////////////////////////////
		//	Player scored reaction
		//////////////////////////////////////////////////////////

		private void PlayerScored(int playerId)
		{
			// Hits are ignored once the count is 0, so the empty message goes out once per
			// SetHitsCount; a count of 3 empties on the third hit.
			if( playerId == _playerId &&
				_actualCount > 0
			  )
			{
				Decrement(1);
			}
		}

		private void Decrement(int value)
		{
			// One-shot bars drop to 0 on their first hit, whatever the count.
			if( _justOneShot )
				_actualCount = 0;

			_actualCount -= value;

			if( _actualCount < 0 )
				_actualCount = 0;

			if( _actualCount == 0 )
				MessengerGlobal<int>.Broadcast("INGAME_HEALTH_BAR_EMPTY", _playerId);
		}
	}
}
