/*
 * Drives a rocket effect on top of MoveTo. While the base class moves the object, the rocket turns
 * each frame to face its direction of travel, and a looping flight sound plays. StartEffect starts
 * the launch and flight sounds and keeps the flight sound's AudioEffect. OnEffectEnd fades and
 * later destroys that sound, queues the explosion sound, stops the trail particles, hides the
 * model and plays the explosion particles.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GOE {
	public class Rocket : MoveTo {
		[SerializeField]
		private GameObject _rocketVisual;

		[SerializeField]
		private List<UnityEngine.ParticleSystem> _taleParticles;

		[SerializeField]
		private List<UnityEngine.ParticleSystem> _explosionParticles;

		private Vector3 _previousPosition;
		private Sfx.AudioEffect _audioEffect;

		override public void StartEffect() {
			base.StartEffect();

			var startSfx = new Actions.StartSfx("Rocket_Launch");
			valdetix.GameCtrl.Push(startSfx);
			startSfx = new Actions.StartSfx("Rocket_Flying");
			valdetix.GameCtrl.Push(startSfx);
			// The flight sound's result is read right after Push, and its spawned object's
			// AudioEffect is kept so OnEffectEnd can fade and destroy it.
			var result = startSfx.Result as Actions.StartGOEffectResult;
			_audioEffect = result.EffectObject.GetComponent<Sfx.AudioEffect>();
			_audioEffect.FadeIn(5.0f);
		}

		override protected void OnEffectEnd() {

			_audioEffect.FadeOut(5.0f);
			// The sound object is destroyed after 2 s, before the 5 s fade-out has run its full
			// length.
			StartForkCoroutine(DelayedAudioEffectDestroy(2.0f));
			StartForkCoroutine(DelayedExplosionSfx());

			base.OnEffectEnd();

			for (int i = 0; i < _taleParticles.Count; i++) {
				_taleParticles[i].Stop();
			}

			_rocketVisual.SetActive(false);

			for (int i = 0; i < _explosionParticles.Count; i++) {
				_explosionParticles[i].Play();
			}
		}

		private IEnumerator DelayedAudioEffectDestroy(float time) {

			if (time > 0.0f) {
				yield return new WaitForSeconds(time);
			}
			Destroy(_audioEffect.gameObject);
			_audioEffect = null;
		}

		private IEnumerator DelayedExplosionSfx() {

			yield return new WaitForSeconds(0.1f);

			valdetix.GameCtrl.Push(new Actions.StartSfx("Rocket_Explosion"));
		}

		private void Start() {
			UpdateDirection();
			_previousPosition = this.transform.position;
		}
		private void Update() {
			UpdateDirection();
		}

		private void UpdateDirection() {
			// An unchanged position gives a zero direction, which defines no facing, so the
			// rotation is left as it is.
			if (_previousPosition == gameObject.transform.position) {
				return;
			}

			Vector3 direction = gameObject.transform.position - _previousPosition;
			gameObject.transform.forward = direction;
			_previousPosition = gameObject.transform.position;
		}

		public new class Data : MoveTo.Data {
			public Data(List<Vector3> path, float duration, iTween.EaseType easeType) : base(path, duration, easeType) {

			}
		}
	}
}
