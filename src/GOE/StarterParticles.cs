/*
 * Flies a particle effect tinted with the current player's colour from a start point to an end
 * point, then bursts it and ends the effect. ApplyEffectData places the object, colours both
 * particle systems and starts a one-second iTween move, whose completion calls OnMovementEnd by
 * name. EndCoroutine then stops the trail and plays the burst and hit sound. It clears
 * FlyingParticlesActive after 0.5 s, and 3 s later it removes the particles camera and calls
 * OnEffectEnd.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GOE {

	public class StarterParticles : GOEffect {

		[SerializeField]
		private UnityEngine.ParticleSystem _flyingParticles;

		[SerializeField]
		private UnityEngine.ParticleSystem _explosionParticles;
		public bool FlyingParticlesActive { get; private set; }
	
		public override void ApplyEffectData(GOEffect.EffectData data) {
			FlyingParticlesActive = true;
			base.ApplyEffectData(data);
			// The start position is set before the path is built, so the path's first point is
			// that start.
			this.transform.position = (data as StarterParticles.Data).StartPosition;

			List<Vector3> path = new List<Vector3>();
			path.Add(this.transform.position);
			path.Add((data as StarterParticles.Data).EndPosition);

			_flyingParticles.startColor = Common.GameController.Get().PlayersController.GetActualPlayer.GetColor;
			_explosionParticles.startColor = Common.GameController.Get().PlayersController.GetActualPlayer.GetColor;

			iTween.MoveTo(gameObject, iTween.Hash(
				"path", path.ToArray(),
				"easetype", iTween.EaseType.easeInOutSine,
				"time", 1.0f,
				"oncomplete", "OnMovementEnd"
			));
		}

		private void Start() {

			valdetix.GameCtrl.Push(new Actions.StartSfx("Starter_ParticlesStart"));
		}

		private void OnMovementEnd() {
			StartForkCoroutine(EndCoroutine());
		}

		private IEnumerator EndCoroutine() {
			_flyingParticles.Stop();
			_explosionParticles.transform.rotation = Quaternion.identity;
			_explosionParticles.Play();

			valdetix.GameCtrl.Push(new Actions.StartSfx("Starter_ParticlesHit"));

			yield return new WaitForSeconds(0.5f);
			FlyingParticlesActive = false;

			yield return new WaitForSeconds(3.0f);

			var particlesCamera = GameObject.Find("CameraController/pivot/StarterParticlesCamera");
			valdetix.MonoBehaviourExtend.Destroy(particlesCamera);

			OnEffectEnd();
		}

		public class Data : GOEffect.EffectData{
			public int PlayerId;
			public Vector3 StartPosition;
			public Vector3 EndPosition;
		}
	}
}
