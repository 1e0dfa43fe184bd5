/*
 * Spins a pivot hexagon in place and swings a list of target hexagons around it by a fixed angle
 * each time the base Mechanism runs it. The units standing on them are carried along. A freeze
 * counter can skip runs. During a run a looping sound plays, each unit is reparented under the
 * hexagon it stands on, and every frame adds _speed degrees about the world Y axis until the step
 * is reached. Afterwards units return to their saved parents, and neighbor links are rebuilt for
 * the targets and for the hexagons around them before and after the turn.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Playground.Hexagons;
using Units;
using valdetix;

namespace Playground.Mechanisms
{
	public class RotatorMechanism : Mechanism
	{
		[SerializeField] private int _movementFreeze;
		/// <summary>
		/// Degrees turned per run.
		/// </summary>
		[SerializeField] private int  _step          = 60;
		/// <summary>
		/// Degrees added per frame, not per second, so how long a turn takes depends on the frame
		/// rate.
		/// </summary>
		[SerializeField] private float _speed = 3.7f;
		[SerializeField] private Hexagon _pivot;
		[SerializeField] private List<Hexagon> _targets;
		/// <summary>
		/// Degrees turned so far in the current run; set back to 0 when the step is reached.
		/// </summary>
		private float _angle = 0.0f;

		private int _actualMovementFreeze;

		private GOE.Sfx.AudioEffect _audioEffect;

		protected override void Awake()
		{
			base.Awake();
			_actualMovementFreeze = _movementFreeze;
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
			// turns and resets the counter.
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

			List<HexagonAttachmentData> attachmetsData = new List<HexagonAttachmentData>(); 
			for (int i = 0; i < _pivot.AttachedUnits.Count; i++) {
				HexagonAttachmentData data = new HexagonAttachmentData();
				data.Unit = _pivot.AttachedUnits[i];
				data.OriginUnitParent = _pivot.AttachedUnits[i].transform.parent;
				attachmetsData.Add(data);

				// Pivot units go under the pivot and target units under their own hexagon, so each
				// unit follows a transform that is rotated.
				_pivot.AttachedUnits[i].transform.parent = _pivot.transform;
			}

			for (int i = 0; i < _targets.Count; i++) {
				Hexagon hexagon = _targets[i];
				for (int j = 0; j < hexagon.AttachedUnits.Count; j++) {
					HexagonAttachmentData data = new HexagonAttachmentData();
					data.Unit = hexagon.AttachedUnits[j];
					data.OriginUnitParent = hexagon.AttachedUnits[j].transform.parent;
					attachmetsData.Add(data);
	
					hexagon.AttachedUnits[j].transform.parent = hexagon.transform;
				}

				// Neighbors from before the turn are kept, so hexagons that the targets move away
				// from also refresh their links.
				for (int j = 0; j < hexagon.NeighborsHexagons.Count; j++) {
					hexagonForReinitNeighbors.Add(hexagon.NeighborsHexagons[j]);
				}
			}
			
			InMove = true;

			while (InMove) {

				float speed = _speed;
				_angle += speed;

				// The frame that crosses the step is cut short. With step 60 and speed 3.7, _angle
				// is 59.2 after 16 frames and the 17th frame makes it 62.9. Speed then becomes
				// 0.8, so the total turn is exactly 60.
				if (_angle - speed < _step && _angle >= _step) {
					speed = _step - (_angle - speed);
					_angle = 0.0f;
					InMove = false;
				}

				// The pivot spins about its own center while every target orbits that same center,
				// so the ring keeps its shape around the pivot.
				_pivot.transform.RotateAround(_pivot.transform.position, new Vector3(0.0f, 1.0f, 0.0f), speed);

				for (int i = 0; i < _targets.Count; i++) {
					_targets[i].transform.RotateAround(_pivot.transform.position, new Vector3(0.0f, 1.0f, 0.0f), speed);
				}

				yield return null;
			}

			_audioEffect.FadeOut(5.0f);
			StartForkCoroutine(DelayedDestroyCoroutine(_audioEffect.gameObject, 2.0f));
			_audioEffect = null;

			for (int i = 0; i < attachmetsData.Count; i++) {
				attachmetsData[i].Unit.transform.parent = attachmetsData[i].OriginUnitParent;
			}

			for (int i = 0; i < _targets.Count; i++) {
				Hexagon hexagon = _targets[i];
				hexagon.FindNeighbors();
				for (int j = 0; j < hexagon.NeighborsHexagons.Count; j++) {
					hexagonForReinitNeighbors.Add(hexagon.NeighborsHexagons[j]);
				}	
			}
			for (int i = 0; i < hexagonForReinitNeighbors.Count; i++) {
				hexagonForReinitNeighbors[i].FindNeighbors();
			}
		}

		/// <summary>
		/// The list is built once and cached, so changes to _targets after the first call are not
		/// reflected.
		/// </summary>
		protected override List<Hexagon> AllOwnedHexagons()
		{
			if (null == _allOwnedHexagons) {
				_allOwnedHexagons = new List<Hexagon>();
				_allOwnedHexagons.Add(_pivot);
				for (int i = 0; i < _targets.Count; i++) {
					_allOwnedHexagons.Add(_targets[i]);
				}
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
	} //class RotatorMechanism
} //namespace
