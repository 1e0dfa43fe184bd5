/*
 * Shows a promotional panel at startup only after a growing number of skipped launches, keeping
 * the threshold and a launch counter in PlayerPrefs between sessions. When the counter has reached
 * the threshold, Start runs a delayed coroutine that fires the "Start" trigger, raises the
 * threshold and resets the counter to 1. With a stored threshold of 1 and increment 1, the panel
 * shows on launches 2, 4, 7, 11 and so on.
 */
namespace UI.MainMenu {

	using UnityEngine.EventSystems;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine.UI;
	using valdetix;
	using UnityEngine;

	public class JennyPanelCtrl : MonoBehaviourExtend {

		/// <summary>
		/// The inspector value only seeds PlayerPrefs on the first run; later runs load the saved
		/// threshold instead.
		/// </summary>
		[SerializeField] private int   _ignoredStartsCount;
		[SerializeField] private int   _ignoredStartsCountMax   = 15;
		[SerializeField] private int   _ignoredStartIncrement   = 1;
		[SerializeField] private float _startDelay              = 2.0f;

		private Animator _animator;

		/// <summary>
		/// Plays the click sound, opens the external page and fires the animator's "Reset" trigger.
		/// </summary>
		public void ProscessButton() {
			GameCtrl.Push( new Actions.StartSfx( "Button_Click" ));
			Application.OpenURL("http://www.qubixgames.example/Projects/Lilows2/WebRedirect/Simply3DCartoon.html");
			_animator.SetTrigger("Reset");
		}

		private void Start() {
			_animator = GetComponent<Animator>();

			if (!PlayerPrefs.HasKey("JENNYS_IGNORED_STARTS_COUNT")) {
				PlayerPrefs.SetInt("JENNYS_IGNORED_STARTS_COUNT",_ignoredStartsCount);
			} else {
				_ignoredStartsCount = PlayerPrefs.GetInt("JENNYS_IGNORED_STARTS_COUNT");
			}

			if (!PlayerPrefs.HasKey("JENNYS_IGNORED_STARTS")) {
				PlayerPrefs.SetInt("JENNYS_IGNORED_STARTS",1);
			} else {
				// This is the saved launch counter, not the threshold field.
				var ignoredStartsCount = PlayerPrefs.GetInt("JENNYS_IGNORED_STARTS");
				if (ignoredStartsCount >= _ignoredStartsCount) {
					StartForkCoroutine(DelayedStartCoroutine());
				} else {
					PlayerPrefs.SetInt("JENNYS_IGNORED_STARTS",ignoredStartsCount + 1);
				}
			}

			PlayerPrefs.Save();
		}

		private IEnumerator DelayedStartCoroutine() {

			if (_startDelay > 0.0f) {
				yield return new WaitForSeconds(_startDelay);
			}

			_ignoredStartsCount += _ignoredStartIncrement;
			// Once capped at 15, the panel shows every 15th launch.
			if (_ignoredStartsCount > _ignoredStartsCountMax) {
				_ignoredStartsCount = _ignoredStartsCountMax;
			}
			PlayerPrefs.SetInt("JENNYS_IGNORED_STARTS",1);
			_animator.SetTrigger("Start");

			PlayerPrefs.SetInt("JENNYS_IGNORED_STARTS_COUNT", _ignoredStartsCount);
			PlayerPrefs.SetInt("JENNYS_IGNORED_STARTS",1);
			PlayerPrefs.Save();
		}
	}
}
