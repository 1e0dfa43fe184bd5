/*
 * Base for board mechanisms that run one movement as a coroutine and keep their hexagons' units in
 * step while it runs. StartMechanism ignores calls while a run is in progress. Otherwise a run
 * goes through OnMechanismStart, a per-frame pass that pins units onto their hexagons, and the
 * subclass's MechanismCoroutine to its end. It then calls each owned hexagon's OnMechanismEnd and
 * the mechanism's own OnMechanismEnd. Awake subscribes to a global force-to-end message, and
 * OnDestroy unsubscribes only if Awake did.
 */
using UnityEngine;
using valdetix;
using System.Collections;
using System.Collections.Generic;
using Playground.Hexagons;
using Units;

namespace Playground.Mechanisms
{
	public abstract class Mechanism : MonoBehaviourExtend
	{
		public enum StartingEventType
		{
			PLAYER_MOVE = 0,
			PLAYER_CHANGE
		}

		[SerializeField] private StartingEventType _startingEventType;

		public bool InProgress
		{
			get;
			private set;
		}

		public bool InMove {
			get {
				return _inMove;
			}
			protected set {
				_inMove = value;
			}
		}
		private bool _inMove;

		public StartingEventType StartingType {
			get {
				return _startingEventType;
			}
			set {
				_startingEventType = value;
			}
		}


		private bool _messagesRegistered;

		protected List<Hexagon> _allOwnedHexagons;

		public void StartMechanism()
		{
			if (InProgress == true) {
				return;
			}

			StartForkCoroutine(StartMechanismCoroutine());
		}

		protected virtual void OnMechanismStart()
		{

		}

		protected virtual void OnMechanismEnd()
		{

		}

		protected virtual void Awake()
		{
			InProgress = false;
			MessengerGlobal<int>.AddListener("FORCE_MECHANISMS_MOVEMENT_TO_END", ForceMovementToEnd);
			_messagesRegistered = true;
		}

		void OnDestroy()
		{
			if (_messagesRegistered) {
				MessengerGlobal<int>.RemoveListener("FORCE_MECHANISMS_MOVEMENT_TO_END", ForceMovementToEnd);
			}
		}

		protected virtual void ForceMovementToEnd(int value)
		{

		}

		protected IEnumerator DelayedDestroyCoroutine(GameObject obj, float time)
		{
			GameObject objectForDestroy = obj;
			// With a time of zero or less, the object is destroyed without waiting a frame.
			if (time > 0.0f) {
				yield return new WaitForSeconds(time);
			}
			Destroy(objectForDestroy);
		}
		
		private IEnumerator StartMechanismCoroutine()
		{
			InProgress = true;
			OnMechanismStart();
			StartForkCoroutine(InProgressCoroutine());
			// Waits for the subclass's movement to finish. The hexagon updates and InProgress =
			// false come only after it, and that also ends the loop in InProgressCoroutine.
			yield return StartChildCoroutine(MechanismCoroutine());
			UpdateHexagonsOnEnd(HexagonsForUpdateOnEnd());
			OnMechanismEnd();
			InProgress = false;
		}

		private IEnumerator InProgressCoroutine()
		{
			while (InProgress) {
				UpdateHexagonsInProgress();
				yield return null;
			}
		}

		/// <summary>
		/// This returns null, while UpdateHexagonsInProgress iterates the list with no null check.
		/// A subclass run through StartMechanism therefore needs to override it with a real list.
		/// </summary>
		protected virtual List<Hexagon> AllOwnedHexagons()
		{
			return null;
		}

		protected virtual List<Hexagon> HexagonsForUpdateOnEnd()
		{
			return AllOwnedHexagons();
		}

		private void UpdateHexagonsInProgress()
		{
			List<Unit> units = null;
			List<Hexagon> hexagons = AllOwnedHexagons();
			for (int i = 0; i < hexagons.Count; i++) {
				units = hexagons[i].AttachedUnits;
				for (int j = 0; j < units.Count; j++) {
					units[j].gameObject.transform.rotation = Quaternion.identity;
					// Each frame, units are snapped to their hexagon's x and z at height 0.01 with
					// no rotation. This way they follow a moving or turning hexagon without
					// tilting with it.
					units[j].gameObject.transform.position = new Vector3(hexagons[i].transform.position.x, 0.01f, hexagons[i].transform.position.z);
				}
				if (hexagons[i].Definition.HexagonType == Hexagon.HexagonType.DETONATOR) {
					(hexagons[i] as HexDetonator).RotateToCastle();
				}
			}
		}

		private void UpdateHexagonsOnEnd(List<Hexagon> hexagons)
		{
			if (null == hexagons || hexagons.Count == 0) {
				return;
			}

			for (int i = 0; i < hexagons.Count; i++) {
				hexagons[i].OnMechanismEnd(this);
			}
		}
		
		protected abstract IEnumerator MechanismCoroutine();
	} //class Mechanism
} //namespace
