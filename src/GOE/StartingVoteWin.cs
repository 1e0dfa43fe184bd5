/*
 * Plays a burst of particles in the colour given in its Data, then ends the effect once
 * _durationForDelete seconds (5 by default) have passed since Start.
 */
using System.Collections;
using UnityEngine;

namespace GOE {

	public class StartingVoteWin : GOEffect {

		[SerializeField]
		private UnityEngine.ParticleSystem _particles;

		[SerializeField]
		private float _durationForDelete = 5.0f;

		public override void ApplyEffectData(GOEffect.EffectData data) {
			base.ApplyEffectData(data);
			_particles.startColor = (data as StartingVoteWin.Data).Color;
			_particles.Play();
		}

		private void Start() {
			StartForkCoroutine(WaitingForDeleteCoroutine());
		}

		private IEnumerator WaitingForDeleteCoroutine() {
			yield return new WaitForSeconds(_durationForDelete);
			OnEffectEnd();
		}

		public class Data : GOEffect.EffectData {
			public Color Color;
		}
	}
}
