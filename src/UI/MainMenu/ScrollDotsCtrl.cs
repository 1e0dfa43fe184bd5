/*
 * Keeps one page-indicator dot active for the current page of a ScrollRectSnap and jumps to a page
 * when a dot is touched. Awake hides every dot; then Start and each Update ask the scroll for its
 * page and switch dots only when the page changes.
 */
namespace UI.MainMenu {

	using UnityEngine;
	using UnityEngine.EventSystems;
	using System.Collections.Generic;
	using valdetix;

	public class ScrollDotsCtrl : MonoBehaviourExtend {

		[SerializeField] private List<GameObject> _dots;
		[SerializeField] private ScrollRectSnap _scrollRectSnap;

		/// <summary>
		/// Starts at -1 so the first real page index always updates the dots.
		/// </summary>
		private float _actualIndex = -1;

		public void ProcessDotTouch(BaseEventData data) {
			var objName = data.selectedObject.name;
			// Reads the number after "PageID_" in the selected object's name, so "Dot_PageID_3"
			// gives 3; TryParse leaves 0 on failure, so an unreadable name goes to page 0.
			var pageIdText	= objName.Substring(objName.IndexOf("PageID_") + 7);
			var pageId	= -1;
			int.TryParse(pageIdText, out pageId);
			_scrollRectSnap.GoToPage(pageId);
		}

		private void Awake() {
			HideAllDots();
		}

		private void Start() {
			UpdateDots();
		}

		private void HideAllDots() {
			for (int index = 0; index < _dots.Count; ++index) {
				_dots[index].SetActive(false);
			}
		}

		private void Update() {
			UpdateDots();
		}

		private void UpdateDots(int forcedIndex = -1) {
			var index = 0;
			// -1 means no forced index, so the page comes from the scroll.
			if (forcedIndex != -1) {
				index = forcedIndex;
			} else {
				ScrollRecord scrollRecordIgnored = null;
				index = _scrollRectSnap.ActualPageIndex(ref scrollRecordIgnored);
			}

			if (_actualIndex == index) {
				return;
			}
			_actualIndex = index;

			for (int i = 0; i < _dots.Count; ++i) {
				_dots[i].SetActive(i == _actualIndex);
			}
		}
	}
}
