/*
 * Moves one hexagon, with the units on it, between the positions of a list of target hexagons and
 * its own start position. It moves one leg each time the base Mechanism runs it. A run may be
 * skipped by a freeze counter. Otherwise it starts a looping sound, puts the hexagon and its units
 * under the MoveToContainer pivot, moves the pivot, and waits until the pivot's end callback
 * clears InMove. It then stops the sound, restores the parents and rebuilds neighbor links around
 * both the old and the new spot.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Playground.Hexagons;
using Common;
using Units;
using valdetix;

namespace Playground.Mechanisms
{
	public class LiftMechanism : Mechanism
	{
		[SerializeField] private MoveToContainer _pivot;
		[SerializeField] private List<Hexagon> _targets;
		[SerializeField] private float		   _duration = 1f;
        [SerializeField][HideInInspector] private Hexagon _liftHexagon;
		[SerializeField] private int _movementFreeze;
		
		/// <summary>
		/// Index of the next leg; a value equal to _targets.Count means the next leg returns to the
		/// start position.
		/// </summary>
		private int _targetIndex;

		private int _actualMovementFreeze;

		private Vector3 _startingPosition;

		[SerializeField] [HideInInspector] private GameObject _hexagonsContainer;

		private GOE.Sfx.AudioEffect _audioEffect;

		protected override void Awake()
		{
			base.Awake();
			_startingPosition = _pivot.transform.position;
			_actualMovementFreeze = _movementFreeze;
			// InMove goes false only in this callback, so the wait loop in MechanismCoroutine ends
			// only when the pivot reports that its move is done.
			_pivot.SetOnMovementEndHandler(OnMovementComplete);
		}

		void Start()
		{
			for (int i = 0; i < AllOwnedHexagons().Count; i++) {
				AllOwnedHexagons()[i].SetAsPartOfMechanism();
			}
		}

		protected override IEnumerator MechanismCoroutine()
		{
			if (_targets.Count == 0) {
				yield break;
			}

			// With _movementFreeze 2, the first two runs only count down and return; the third run
			// moves and resets the counter to 2.
			if (_actualMovementFreeze > 0) {
				_actualMovementFreeze--;
				yield break;
			}

			Actions.StartSfx sfxEffect = new Actions.StartSfx("Rocket_Flying");
			GameCtrl.Push(sfxEffect);
			Actions.StartGOEffectResult result = sfxEffect.Result as Actions.StartGOEffectResult;
			_audioEffect = result.EffectObject.GetComponent<GOE.Sfx.AudioEffect>();
			_audioEffect.FadeIn(5.0f);
			
			_actualMovementFreeze = _movementFreeze;

			List<Hexagon> hexagonForReinitNeighbors = new List<Hexagon>();

			// Parenting the hexagon and its units to the pivot makes them ride along with the
			// move; each unit's old parent is saved so it can be put back afterwards.
			_liftHexagon.transform.parent = _pivot.transform;
			List<HexagonAttachmentData> attachmetsData = new List<HexagonAttachmentData>(); 
			for (int i = 0; i < _liftHexagon.AttachedUnits.Count; i++) {
				HexagonAttachmentData data = new HexagonAttachmentData();
				data.Unit = _liftHexagon.AttachedUnits[i];
				data.OriginUnitParent = _liftHexagon.AttachedUnits[i].transform.parent;
				attachmetsData.Add(data);

				_liftHexagon.AttachedUnits[i].transform.parent = _pivot.transform;
			}

			// Neighbors at the old spot are kept so that their links can be refreshed once the
			// hexagon has left them.
			for (int i = 0; i < _liftHexagon.NeighborsHexagons.Count; i++) {
				hexagonForReinitNeighbors.Add(_liftHexagon.NeighborsHexagons[i]);
			}
			
			Vector3 position;
			// With two targets the legs go target 0, target 1, start, then target 0 again, because
			// the -1 becomes 0 after the increment.
			if (_targetIndex >= _targets.Count) {
				position = _startingPosition;
				_targetIndex = -1;
			} else {
				position = _targets[_targetIndex].gameObject.transform.position;
			}
			_targetIndex++;
			InMove = true;
			_pivot.MoveTo(position, iTween.EaseType.easeInOutSine, _duration);

			while (InMove) {
				yield return null;
			}

			_audioEffect.FadeOut(5.0f);
			StartForkCoroutine(DelayedDestroyCoroutine(_audioEffect.gameObject, 2.0f));
			_audioEffect = null;

			_liftHexagon.transform.parent = _hexagonsContainer.transform;
			for (int i = 0; i < attachmetsData.Count; i++) {
				attachmetsData[i].Unit.transform.parent = attachmetsData[i].OriginUnitParent;
			}
			// Neighbors are found at the new spot first, so both the old and the new neighbors
			// recompute their links.
			_liftHexagon.FindNeighbors();
			for (int i = 0; i < _liftHexagon.NeighborsHexagons.Count; i++) {
				hexagonForReinitNeighbors.Add(_liftHexagon.NeighborsHexagons[i]);
			}
			for (int i = 0; i < hexagonForReinitNeighbors.Count; i++) {
				hexagonForReinitNeighbors[i].FindNeighbors();
			}
		}

		protected override List<Hexagon> AllOwnedHexagons()
		{
			if (null == _allOwnedHexagons) {
				_allOwnedHexagons = new List<Hexagon>();
				_allOwnedHexagons.Add(_liftHexagon);
			}
			return (_allOwnedHexagons);
		}

		private void OnMovementComplete() {
			InMove = false;
		}

		private class HexagonAttachmentData
		{
			public Unit Unit;
			public Transform OriginUnitParent;
		}
	} //class LiftMechanism
} //namespace
