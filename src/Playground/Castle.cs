/*
 * Tracks bomb impacts on a player's castle. Each impact plays an animation trigger, spawns hit
 * particles and a sound, then fades out and hides the castle segment that matches the impact.
 * Start must run first, since it collects the bomb locators and the Animator that the other
 * methods use. FadeOutInProgress stays true while a segment's fade is running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Playground {

	public class Castle : valdetix.MonoBehaviourExtend {
	
		[SerializeField]
		[HideInInspector]
		private GameObject _characterStartLocator;
		
		[SerializeField]
		private float _fadeOutSegmentsDelay = 0.3f;

		[SerializeField]
		private float _fadeOutStep = 0.1f;

		[SerializeField]
		[HideInInspector]
		private int _playerId = -1;

		private List<GameObject> _bombLocators;
		private Animator _animator;
		private int _remainingBombsCount;

		private int _segmentsCount = 3;

		public int PlayerId { get { return _playerId; } }

		public bool FadeOutInProgress { get; private set; }
		public GameObject CharacterStartLocator { get { return _characterStartLocator; } }

		public GameObject ActualBombLocator(int remainingBombsCount) {
			// Locators are used from the end of the list: with 3 locators, 2 remaining bombs give
			// index 0 and 0 remaining bombs give index 2.
			return _bombLocators[_bombLocators.Count - 1 - remainingBombsCount];
		}

		public void ProcessBombImpact(int remainingBombsCount, Vector3 targetPosition) {
			
			if (_bombLocators.Count == 0) {
				return;
			}
			_animator.SetTrigger("shot_" + remainingBombsCount);
			_remainingBombsCount = remainingBombsCount;

			GameObject particles = (GameObject)Instantiate(Resources.Load("Prefabs/Particles/CastleHitParticles"));
			particles.transform.parent = transform;
			particles.transform.position = targetPosition;

			valdetix.GameCtrl.Push(new Actions.StartSfx("Castle_Explosion"));

			// FADEOUT
			StartForkCoroutine(FadeOutCoroutine());
		}

		private void HideActualExplodedSegment() {
			// The segment number counts the hits so far: with 3 segments and 2 bombs remaining,
			// this looks for Shot_1.
			var segment = gameObject.transform.Find("Shot_" + (_segmentsCount - _remainingBombsCount));
			if (segment != null) {
				segment.gameObject.SetActive(false);
			}
		}

		private void Start() {
			FadeOutInProgress = false;
			_animator = GetComponent<Animator>();

			_bombLocators = new List<GameObject>();
			for (int i = 0; i < gameObject.transform.childCount; i++) {
				GameObject child = gameObject.transform.GetChild(i).gameObject;
				// Bomb locators are the children whose names contain shot_position_, kept in child
				// order.
				if (child.name.IndexOf("shot_position_") != -1) {
					_bombLocators.Add(child);
				}
			}
		}

		private void OnDestroy() {
			
		}

		private IEnumerator FadeOutCoroutine () {

			FadeOutInProgress = true;

			var segment = gameObject.transform.Find("Shot_" + (_segmentsCount - _remainingBombsCount));
			if (segment == null) {
				FadeOutInProgress = false;
				yield break;
			}
			var container = segment.gameObject;

			yield return new WaitForSeconds(_fadeOutSegmentsDelay);
			
			var renderers = container.GetComponentsInChildren<Renderer>();
			
			bool InProgress = true;

			while (InProgress) {

				InProgress = false;
				for (int i = 0; i < renderers.Length; i++) {

					// Each frame lowers the alpha of every still-visible renderer by _fadeOutStep,
					// clamped at zero, until all of them reach zero; a step of 0.1 from alpha 1
					// takes about 10 frames.
					if (renderers[i].sharedMaterial.color.a > 0.0f) {
						InProgress = true;

						float alpha = renderers[i].sharedMaterial.color.a - _fadeOutStep;
						if (alpha < 0.0f) {
							alpha = 0.0f;
						}

						// Writing through material gives the renderer its own material copy, which
						// sharedMaterial returns on the next read, so the fade goes on from the
						// lowered alpha.
						renderers[i].material.color = new Color(
							renderers[i].sharedMaterial.color.r,
							renderers[i].sharedMaterial.color.g,
							renderers[i].sharedMaterial.color.b,
							alpha
						);
					}
				}

				yield return null;
			}

			HideActualExplodedSegment();

			FadeOutInProgress = false;
		}

	}
}
