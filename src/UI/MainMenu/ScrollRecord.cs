/*
 * Drives one page of the main menu's snapping scroll: it holds the page's playground name and
 * store product, wires its level buttons to MainMenu.OnStartClick and opens its detail panel when
 * tapped. Each frame it measures how far the page sits from the screen center and smooths that
 * value. The smoothed value shrinks the content, fades the listed images, lifts the main button
 * and gates taps.
 */
namespace UI.MainMenu {

	using UnityEngine;
	using UnityEngine.UI;
	using valdetix;
	using Sys = valdetix.Sys;
	using System;
	using System.Collections.Generic;
	using UnityEngine.EventSystems;

	public class ScrollRecord : MonoBehaviourExtend {

		[SerializeField] private string _playgroundName;
		[SerializeField] private string _inAppProductId;
		[SerializeField] private ScrollRectSnap _scrollRectSnap;
		[SerializeField] private GameObject _content;
		[SerializeField] private GameObject _detailContainer;
		[SerializeField] private ScrollRecordDetail _recordDetail;
		[SerializeField] private MainMenu _mainMenuScript;
		[SerializeField] private List<Image> _dynamicAlphaImages;
		[SerializeField] private float _dynamicAlphaMin;
		[SerializeField] private GameObject _buttonYLocator;

		private Vector3 _originLocalScale;
		private string _levelIdForStart;
		[SerializeField] private float _floatingY;
		[SerializeField] private RectTransform _mainButtonTransform;
		private Vector3 _mainButtonOriginPosition;

		[SerializeField] private float _progressLerpTimeFactor = 0.1f, _scaleDelta = 0.4f, _dynamicAlphaMax = 1f;
		/// <summary>
		/// _actualScrollProgress is the smoothed distance from center, 0 when centered and 1 at the
		/// edge. _scrollingProgress holds the last applied value and starts at -1 so the first
		/// frame applies.
		/// </summary>
		private float _screenWidth = -1f, _actualScrollProgress, _scrollingProgress = -1f;

		public GameObject DetailContainer {
			get {
				return _detailContainer;
			}
		}

		public string InAppProductId {
			get {
				return _inAppProductId;
			}
		}

		public string PlaygroundName {
			get {
				return _playgroundName;
			}
		}

		/// <summary>
		/// Ignores taps on a paid page not yet bought and on a page whose smoothed distance exceeds
		/// 0.3.
		/// </summary>
		public void ProcessAction() {
			if (InAppProductId != "FREE" && !Sys.Singleton<Common.AppStoreKit>.Instance.IsInAppProductPurchased(InAppProductId)) {
				return;
			}
			if (_actualScrollProgress > 0.3f) {
				return;
			}
			GameCtrl.Push( new Actions.StartSfx("Button_Click"));
			_recordDetail.Show();
		}

		private void Start() {
			if (_scrollRectSnap == null) {
				// Falls back to a fixed scene path when no ScrollRectSnap is assigned;
				// SetOnClickLevelButtonsEvents below depends on it.
				_scrollRectSnap = GameObject.Find("UI/Canvas/MainMenuPanel/ScrollView").GetComponent<ScrollRectSnap>();
			}
            
			_originLocalScale = _content.transform.localScale;
			SetOnClickLevelButtonsEvents();

			_mainButtonOriginPosition = _mainButtonTransform.position;
		}

		private void OnEnable() {
			// Subscribed only while enabled, so disabled pages ignore the request.
			MessengerGlobal<int>.AddListener(ShowDetailTitleButton.MSG_SHOW_ACTUAL_PLAYGROUND_DETAIL,ShowActualRecord);
		}

		private void OnDisable() {
			MessengerGlobal<int>.RemoveListener(ShowDetailTitleButton.MSG_SHOW_ACTUAL_PLAYGROUND_DETAIL,ShowActualRecord);
		}

		private void ShowActualRecord(int value) {
			ScrollRecord actualScrollRecord = null;
			var pageIndex = _scrollRectSnap.ActualPageIndex(ref actualScrollRecord);
			// Every enabled record receives the message; only the one the scroll reports as
			// current snaps to its page and handles the tap.
			if (pageIndex != -1 && actualScrollRecord == this) {
				_scrollRectSnap.GoToPage(pageIndex);
				ProcessAction();
			}
		}

		private void SetOnClickLevelButtonsEvents() {
			var pageIndex = _scrollRectSnap.PageIndex(this.gameObject);
			// Called without arguments, this skips buttons on inactive children.
			var levelButtons = GetComponentsInChildren<Button>();

			for (int buttonIndex = 0; buttonIndex < levelButtons.Length; ++buttonIndex) {
				var levelButtonName = levelButtons[buttonIndex].gameObject.name;
				if (levelButtonName.IndexOf("LevelButton_ID_") != -1) {
					// Page 2 and "LevelButton_ID_3" give "Level_Page_2_ID_3", which OnStartClick
					// turns into scene 16. The variable is declared inside the loop so each
					// listener captures its own id.
					var levelId		= "Level_Page_" + pageIndex + "_ID_" + levelButtonName.Substring( levelButtonName.IndexOf("ID_") + 3);
					levelButtons[buttonIndex].onClick.AddListener(() => {
						StartLevel(levelId);
					});
				}
			}
		}

		private void StartLevel(string levelId) {
			Debug.Log("captured " + levelId);
			_mainMenuScript.OnStartClick(levelId);
		}

		private void Update() {
			if (_screenWidth == -1f) {
				_screenWidth = Screen.width;
			}

			// A viewport x of 0.5 gives 0, and 0.25 or 0.75 gives 0.5; the result is clamped to
			// 0..1.
			var scrollProgress = Mathf.Abs((Camera.main.WorldToViewportPoint(transform.position).x - 0.5f) / 0.5f);
			if (scrollProgress < 0f) {
				scrollProgress = 0f;
			} else if (scrollProgress > 1f) {
				scrollProgress = 1f;
			}

			// Each frame moves a fraction of factor times deltaTime toward the target; with a
			// factor of 0.1 at 60 fps that is about 0.0017, so the change is gradual.
			_actualScrollProgress = Mathf.Lerp(_actualScrollProgress, scrollProgress, _progressLerpTimeFactor * Time.deltaTime);

			// Runs only when the smoothed value changed. With _scaleDelta 0.4 the content shrinks
			// by 0.4 * progress on x and y, so a scale of 1 becomes 0.8 at 0.5.
			if (_actualScrollProgress != _scrollingProgress) {
				// bg
				_content.transform.localScale = new Vector3(_originLocalScale.x - _scaleDelta * _actualScrollProgress, _originLocalScale.y - _scaleDelta * _actualScrollProgress, _originLocalScale.z);

				// alpha
				var alphaProgress = _dynamicAlphaMax - _dynamicAlphaMin;
				// Alpha runs from _dynamicAlphaMax when centered down to _dynamicAlphaMin at the
				// edge; with min 0.2 and max 1, a progress of 0.5 gives 0.6.
				alphaProgress = _dynamicAlphaMin + alphaProgress * (1f - _actualScrollProgress);
				for (int i = 0; i < _dynamicAlphaImages.Count; ++i) {
					_dynamicAlphaImages[i].color = new Color(_dynamicAlphaImages[i].color.r,_dynamicAlphaImages[i].color.g,_dynamicAlphaImages[i].color.b,alphaProgress);
				}

				// main button position
				var progress = Mathf.Abs(_mainButtonOriginPosition.y - _buttonYLocator.transform.position.y);
				// The button is raised by the absolute origin-to-locator distance times progress,
				// ending that full distance above its origin at 1.
				_mainButtonTransform.position = new Vector3(_mainButtonTransform.position.x, _mainButtonOriginPosition.y + progress * _actualScrollProgress, _mainButtonTransform.position.z);

				_scrollingProgress = _actualScrollProgress;
			}
		}
	}
}
