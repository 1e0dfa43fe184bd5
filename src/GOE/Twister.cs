/*
 * Moves a twister from one targeted character to the next and throws each character it reaches
 * onto a random free hexagon. The object grows from zero scale while it runs. It announces the
 * start and end of twisting through global messages and plays a looping sound. After the last
 * character is thrown, StopTwisterEffects stops the particles, shrinks the object back to zero,
 * fades and destroys the sound and ends the effect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GOE {


	public class Twister : GOEffect {


		private List<Units.Characters.Character> _targetedCharacters;

		
		[SerializeField]
		private List<UnityEngine.ParticleSystem> _particles;

		[SerializeField]
		private float _scaleSpeed = 2.5f;

		private int _targetsCount;
		public bool IsTwisting { get; private set; }
		private Vector3 _expectedScale = Vector3.one;
		private Sfx.AudioEffect _audioEffect;

		public override void ApplyEffectData(GOEffect.EffectData data) {
			base.ApplyEffectData(data);

			// This is the list held by Data, so removing reached characters also shrinks the list
			// passed to Data's constructor.
			_targetedCharacters = (data as Twister.Data).TargetedCharacters;

			Debug.Assert(_targetedCharacters.Count > 0, "GOE.Twister.Start() - no targeted characters added!!!");

			gameObject.transform.localScale = Vector3.zero;
		}

		private void Start() {

			// Start reads the list stored by ApplyEffectData, so that call has to happen before
			// Unity runs Start. The count is taken once here, so every leg uses the same travel
			// time.
			_targetsCount = _targetedCharacters.Count;
			StartForkCoroutine(ScaleCoroutine());
			GoToTargetPosition(_targetedCharacters[0].transform.position);

			IsTwisting = true;
			MessengerGlobal<Twister>.Broadcast("TWISTER_START_TWISTING", this);

			var startSfx = new Actions.StartSfx("Twister_Loop");
			valdetix.GameCtrl.Push(startSfx);
			var result = startSfx.Result as Actions.StartGOEffectResult;
			_audioEffect = result.EffectObject.GetComponent<Sfx.AudioEffect>();
			_audioEffect.FadeIn(5.0f);
		}

		override protected void OnEffectEnd() {
			base.OnEffectEnd();
			
		}

		private void GoToTargetPosition(Vector3 position) {
			List<Vector3> path = new List<Vector3>();
			path.Add(this.transform.position);
			path.Add(position);

			float time = 2.0f;

			// Travel time for each leg: with 1 target it is 2.5 s, with 2 targets 2.0 s each, with
			// 3 targets 1.5 s each; any other count uses 2.0 s.
			if (_targetsCount == 1) {
				time = 2.5f;
			} else if (_targetsCount == 2) {
				time = 2.0f;
			} else if (_targetsCount == 3) {
				time = 1.5f;
			}

			iTween.MoveTo(gameObject, iTween.Hash(
				"path", path.ToArray(),
				"easetype", iTween.EaseType.easeInOutSine,
				"time", time, 
				"oncomplete", "TargetReached"
			));
		}

		private void TargetReached() {

			var character = _targetedCharacters[0];
			_targetedCharacters.RemoveAt(0);

			var hexagon = Common.GameController.RandomizedNormalFreeHexagon(false, false);
			// Draws again until the hexagon holds no attached units.
			while (
				hexagon.AttachedUnits.Count > 0
			) {
				hexagon = Common.GameController.RandomizedNormalFreeHexagon(false, false);
			}

			character.JumpToHexagon(hexagon);
			if (_targetedCharacters.Count > 0) {
				GoToTargetPosition(_targetedCharacters[0].transform.position);
			} else {
				StartForkCoroutine(StopTwisterEffects());
			}
		}

		private IEnumerator ScaleCoroutine() {
			while (InProgress) {
				// Each frame moves the scale a fraction of the way to _expectedScale; with speed
				// 2.5 at 60 fps that is about 4% of the remaining gap.
				gameObject.transform.localScale = Vector3.Lerp(
					gameObject.transform.localScale,
					_expectedScale,
					_scaleSpeed * Time.deltaTime
				);
				yield return null;
			}
		}

		private IEnumerator StopTwisterEffects() {

			for (int i = 0; i < _particles.Count; i++) {
				_particles[i].Stop();
			}
			yield return new WaitForSeconds(0.5f);

			IsTwisting = false;
			MessengerGlobal<Twister>.Broadcast("TWISTER_END_TWISTING", this);
			_expectedScale = Vector3.zero;

			_audioEffect.FadeOut(5.0f);
			yield return new WaitForSeconds(1.5f);
			valdetix.MonoBehaviourExtend.Destroy(_audioEffect.gameObject);

			OnEffectEnd();
		}

		public class Data : GOEffect.EffectData {

			private List<Units.Characters.Character> _targetedCharacters;

			public Data(List<Units.Characters.Character> targetedCharacters) {
				_targetedCharacters = targetedCharacters;
			}

			public List<Units.Characters.Character> TargetedCharacters { get { return _targetedCharacters; } }
		}
	}
}
