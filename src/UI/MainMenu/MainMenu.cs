/*
 * Runs the main menu: it restores the last viewed page, starts levels behind a cloud transition
 * and shows an advertisement button. Start subscribes to ad and panel messages, and OnDestroy
 * removes them. A level click is ignored until the clouds have opened, then it closes them;
 * OnCloudsFinished("show") loads the level and saves the current page to
 * "MAIN_MENU_ACTUAL_RECORD_ID". Each frame, Update keeps an interstitial request cycle going and
 * toggles the ad button.
 */
namespace UI.MainMenu {
	
	using UnityEngine;
	using UnityEngine.UI;
	using System.Collections;
	using valdetix;
	using Sys = valdetix.Sys;

	public class MainMenu : MonoBehaviourExtend {

		[SerializeField] private Canvas			_canvas;
		[SerializeField] private CloudsUICtrl	_cloudsUI;
		[SerializeField] private ScrollRectSnap _scrollRectSnap;	
		[SerializeField] private Button			_advertisementButton;	

		private Vector3 _btnStartOrigin;

		/// <summary>
		/// Set once a banner replaces a missing interstitial; nothing here clears it, so the ad
		/// button stays hidden for the rest of this menu.
		/// </summary>
		private bool _bannerCreated				= false;
		private bool _scrollPanelShowed			= false;
		private bool _infoPanelShowed			= false;
		/// <summary>
		/// Cleared by the interstitial loaded or failed message, which ends the wait in
		/// LoadInterstitialTestCoroutine.
		/// </summary>
		private bool _interstitialLoadingInProgress;	
		/// <summary>
		/// Stops LoadInterstitialTestUpdate from starting a second cycle, including during the
		/// 3-second pause after each request.
		/// </summary>
		private bool _interstitialCoroutineRunning;	

		/// <summary>
		/// Only OnCloudsFinished moves this to CLOUDS_OPENED, which OnStartClick requires whenever
		/// clouds are present.
		/// </summary>
		private State _state					= State.CLOUDS_OPENING;

		private int _levelToStart               = -1;

		/// <summary>
		/// Shows an interstitial if one is ready; otherwise it falls back to a bottom banner.
		/// </summary>
		public void ProcessPlayVideoButton() {
			GameCtrl.Push( new Actions.StartSfx("Button_Click"));

			if (Ads.AdsCtrl.Instance().ShowInterstitial()) {
				Debug.Log("==== INTERSTITIAL SHOW - true");
			} else {
				Ads.AdsCtrl.Instance().CreateBanner(Ads.iAdBannerPosition.Bottom, Ads.iAdBannerType.Banner);
				_bannerCreated = true;
			}
		}
		public void OnStartClick(string levelId) {
			GameCtrl.Push( new Actions.StartSfx("Button_Click"));

			// The click sound plays even when the click is rejected here.
			if (_cloudsUI != null && _state != State.CLOUDS_OPENED) {
				return;
			}

			// For "Level_Page_2_ID_3", the page is "2" and the index is "3", so 2 * 6 + 3 = 15,
			// incremented to scene build index 16.
			var pageIndex	= levelId.Substring(levelId.IndexOf("Page_") + 5);
			pageIndex		= pageIndex.Substring(0,pageIndex.IndexOf("_"));
			var levelIndex	= levelId.Substring(levelId.IndexOf("ID_") + 3);
			var levelsPerPage = 6;
    
			_levelToStart = int.Parse(pageIndex) * levelsPerPage + int.Parse(levelIndex);

			_levelToStart++;

			MessengerGlobal<int>.Broadcast("UI_MAIN_MENU_HIDE_RECORD_DETAIL", -1);
			
			// Without clouds the level loads at once; with clouds, loading waits for
			// OnCloudsFinished.
			if (_cloudsUI != null) {
				CloseClouds();
			} else {
				Application.LoadLevel(_levelToStart);
				ScrollRecord actualScrollRecord = null;
				PlayerPrefs.SetInt("MAIN_MENU_ACTUAL_RECORD_ID", _scrollRectSnap.ActualPageIndex(ref actualScrollRecord));
			}
		}

		private void Start() {

			MessengerGlobal<int>.AddListener("Ads.Advertisements.INTERSTITIAL_AD_LOADED_EVENT",interstitialAdLoadedEvent);
			MessengerGlobal<string>.AddListener("Ads.Advertisements.INTERSTITIAL_AD_FAILED_EVENT",interstitalAdFailedEvent);

			MessengerGlobal<ScrollRecordDetail>.AddListener("UI_MAIN_MENU_SCROLL_PANEL_SHOWED",ScrollPanelShowed);
			MessengerGlobal<ScrollRecordDetail>.AddListener("UI_MAIN_MENU_SCROLL_PANEL_HIDDEN",ScrollPanelHidden);

			MessengerGlobal<InfoPanel>.AddListener("UI_MAIN_MENU_INFO_PANEL_SHOWED",InfoPanelShowed);
			MessengerGlobal<InfoPanel>.AddListener("UI_MAIN_MENU_INFO_PANEL_HIDDEN",InfoPanelHidden);

			Sys.Singleton<MusicCtrl>.Instance.SetVolume(1.0f,false,0.5f);

			if (_cloudsUI != null) {
				_cloudsUI.SetOnAnimationEndDelegate(OnCloudsFinished);
				OpenClouds();
			}

			if (!PlayerPrefs.HasKey("MAIN_MENU_ACTUAL_RECORD_ID")) {
				PlayerPrefs.SetInt("MAIN_MENU_ACTUAL_RECORD_ID",0);
			}
			var pageIndex = PlayerPrefs.GetInt("MAIN_MENU_ACTUAL_RECORD_ID");
			// Clamps the saved page to the last existing one before scrolling there; for example,
			// a saved 9 with 8 pages becomes 7.
			if (pageIndex >= _scrollRectSnap.PagesCount()) {
				PlayerPrefs.SetInt("MAIN_MENU_ACTUAL_RECORD_ID",_scrollRectSnap.PagesCount() - 1);
			}
			_scrollRectSnap.GoToPage(PlayerPrefs.GetInt("MAIN_MENU_ACTUAL_RECORD_ID"));
		}

		private void ScrollPanelShowed(ScrollRecordDetail scrollDetail) {
			_scrollPanelShowed = true;
		}
	
		private void ScrollPanelHidden(ScrollRecordDetail scrollDetail) {
			_scrollPanelShowed = false;
		}	

		private void InfoPanelShowed(InfoPanel infoPanel) {
			_infoPanelShowed = true;
		}
	
		private void InfoPanelHidden(InfoPanel infoPanel) {
			_infoPanelShowed = false;
		}

		private void OnDestroy() {
			MessengerGlobal<int>.RemoveListener("Ads.Advertisements.INTERSTITIAL_AD_LOADED_EVENT",interstitialAdLoadedEvent);
			MessengerGlobal<string>.RemoveListener("Ads.Advertisements.INTERSTITIAL_AD_FAILED_EVENT",interstitalAdFailedEvent);

			MessengerGlobal<ScrollRecordDetail>.RemoveListener("UI_MAIN_MENU_SCROLL_PANEL_SHOWED",ScrollPanelShowed);
			MessengerGlobal<ScrollRecordDetail>.RemoveListener("UI_MAIN_MENU_SCROLL_PANEL_HIDDEN",ScrollPanelHidden);	

			MessengerGlobal<InfoPanel>.RemoveListener("UI_MAIN_MENU_INFO_PANEL_SHOWED",InfoPanelShowed);
			MessengerGlobal<InfoPanel>.RemoveListener("UI_MAIN_MENU_INFO_PANEL_HIDDEN",InfoPanelHidden);	
			
			Ads.AdsCtrl.Instance().DestroyBanner();
		}

		private void Update() {
			LoadInterstitialTestUpdate();

			// The button shows only when no panel is open, an interstitial is available, no banner
			// was created and more than 5 minutes have passed since the last interstitial.
			var showAdvertisement =
				!_infoPanelShowed &&
				!_scrollPanelShowed &&
				Ads.AdsCtrl.Instance().IsAvailable() &&
				!_bannerCreated &&
				Ads.AdsCtrl.Instance().LastInterstitialShowDeltaTimeInMinutes() > 5;

			// Toggles only when visibility differs, so SetActive is not called every frame.
			if (!showAdvertisement && _advertisementButton.gameObject.activeInHierarchy) {
				_advertisementButton.gameObject.SetActive(false);
				_advertisementButton.interactable = false;
			} else if (showAdvertisement && !_advertisementButton.gameObject.activeInHierarchy) {
				_advertisementButton.gameObject.SetActive(true);
				_advertisementButton.interactable = true;
			}
		}

		private void LoadInterstitialTestUpdate() {
			if (_interstitialCoroutineRunning || Ads.AdsCtrl.Instance().IsAvailable()) {
				return;
			}

			StartForkCoroutine(LoadInterstitialTestCoroutine());
		} 

		private IEnumerator LoadInterstitialTestCoroutine() {
			_interstitialLoadingInProgress	= true;
			_interstitialCoroutineRunning	= true;
			Ads.AdsCtrl.Instance().LoadInterstitial();			   	

			while (_interstitialLoadingInProgress) {
				yield return null;
			}

			// After a failed load, the next request comes no sooner than 3 seconds later.
			yield return new WaitForSeconds(3.0f);
			_interstitialCoroutineRunning = false;
		}

		private void bannerViewDidChangeEvent(bool isShowing)
		{
			Debug.Log("bannerViewDidChangeEvent");
		}
				
		private void interstitialAdLoadedEvent(int value)
		{
			_interstitialLoadingInProgress = false;
		}
		
		private void interstitalAdFailedEvent(string error)
		{
			_interstitialLoadingInProgress = false;
		}
		
		private void interstitialDidUnloadEvent()
		{
		}
		
		private void moviePlaybackCompletedEvent()
		{
			Debug.Log( "moviePlaybackCompletedEvent" );
		}

		/// <summary>
		/// "hide" ends the opening and unlocks level clicks; "show" means the clouds cover the
		/// screen, so the level loads and the current page is saved.
		/// </summary>
		private void OnCloudsFinished(string name) {
			if (name == "hide") {
				_state = State.CLOUDS_OPENED;
			} else if (name == "show") {
				_state = State.CLOUDS_CLOSED;
				Application.LoadLevel(_levelToStart);
				ScrollRecord actualScrollRecord = null;
				PlayerPrefs.SetInt("MAIN_MENU_ACTUAL_RECORD_ID", _scrollRectSnap.ActualPageIndex(ref actualScrollRecord));
			}
		}

		private void OpenClouds() {
			_cloudsUI.Hide(0f);
			_state = State.CLOUDS_OPENING;
		}

		private void CloseClouds() {
			_cloudsUI.Show(0f);
			_state = State.CLOUDS_CLOSING;
		}

		/// <summary>
		/// OPENING and CLOSING are set when a cloud animation starts; OPENED and CLOSED are set
		/// when OnCloudsFinished reports its end.
		/// </summary>
		public enum State {
			CLOUDS_OPENING,
			CLOUDS_OPENED,
			CLOUDS_CLOSING,
			CLOUDS_CLOSED
		}
	}
}
