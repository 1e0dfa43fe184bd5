/*
 * Shows a popup announcing unlocked playgrounds, hiding the listed objects while it is open. Start
 * deactivates the popup, and Show and Hide drive its animator. Show also records in PlayerPrefs
 * that the message for this unlock type was seen.
 */
namespace UI {
	using UnityEngine;
	using System.Collections.Generic;
	using valdetix;

	public class PlaygroundsUnlocked : MonoBehaviourExtend {

		[SerializeField] private List<GameObject> _objectsForHide;

		private Animator _animator;

		public UnlockType UnlockPlaygroundType = UnlockType.UNDEFINED;

		public enum UnlockType {
			FIRST_FROZEN_LAKE_SINGLEPLAYER,
			FIRST_VOLCANO_SINGLEPLAYER,
			UNDEFINED
		}

		public void ProcessOpenButton() {
			GameCtrl.Push( new Actions.StartSfx("Button_Click"));
			Show();
		}

		public void ProcessCloseButton() {
			GameCtrl.Push( new Actions.StartSfx("Button_Click"));
			Hide();
		}

		/// <summary>
		/// Reverses Show by deactivating the popup and reactivating the objects it hid.
		/// </summary>
		public void HideAnimationFinished() {
			gameObject.SetActive(false);
			for (int i = 0; i < _objectsForHide.Count; ++i) {
				_objectsForHide[i].SetActive(true);
			}
		}

		private void Start() {
			_animator = GetComponent<Animator>();
			gameObject.SetActive(false);
		}

		public void Show() {
			gameObject.SetActive(true);
			for (int i = 0; i < _objectsForHide.Count; ++i) {
				_objectsForHide[i].SetActive(false);
			}

			// The key ends with the enum name, for example
			// "PLAYGROUNDS_UNLOCKED_MESSAGE_SHOWED_FIRST_VOLCANO_SINGLEPLAYER".
			PlayerPrefs.SetInt("PLAYGROUNDS_UNLOCKED_MESSAGE_SHOWED_" + UnlockPlaygroundType,1);
			PlayerPrefs.Save();
		// Sets the main menu's saved page to 4 or 8, which MainMenu.Start reads to open on that
		// page.
		if (UnlockPlaygroundType == UnlockType.FIRST_FROZEN_LAKE_SINGLEPLAYER) {
			PlayerPrefs.SetInt("MAIN_MENU_ACTUAL_RECORD_ID",4);
		} else if (UnlockPlaygroundType == UnlockType.FIRST_VOLCANO_SINGLEPLAYER) {
			PlayerPrefs.SetInt("MAIN_MENU_ACTUAL_RECORD_ID",8);
		}
			_animator.SetTrigger("Show");
		}

		private void Hide() {
			_animator.SetTrigger("Hide");
		}
	}
}
