/*
 * Plays a one-shot unlock animation with particles and reports InProgress while it runs. The
 * coroutine fires "Unlock", starts the particles after the frame ends, then polls each frame until
 * layer 0 reaches "Base Layer.End". Calls made in the meantime are ignored.
 */
namespace UI.MainMenu {

	using UnityEngine;
	using System.Collections;
	using valdetix;

	public class LockChainCtrl : MonoBehaviourExtend {

		[SerializeField] private ParticleSystem _coreParticles;

		private Animator _animator;
		private int      _anmEndState = Animator.StringToHash("Base Layer.End");

		public bool InProgress {
			get;
			private set;
		}

		public void StartUnlockAnimation() {
			if (InProgress) {
				return;
			}
			StartForkCoroutine(UnlockAnimationCoroutine());
		}

		private void Start() {
			InProgress = false;
			_animator = GetComponent<Animator>();
		}

		private IEnumerator UnlockAnimationCoroutine() {
			InProgress = true;
			_animator.SetTrigger("Unlock");
			yield return new WaitForEndOfFrame();
			_coreParticles.Play();

			while (_animator.GetCurrentAnimatorStateInfo(0).nameHash != _anmEndState) {
				yield return null;
			}
			InProgress = false;
		}
	}
}
