/*
 * Lazily created singleton that tracks interstitial ad state and the time of the last interstitial
 * shown. Private event handlers update the loaded and loading flags and broadcast the matching
 * event name through MessengerGlobal, using -1 as the payload where there is no data. The last
 * show time is stored in PlayerPrefs as comma-separated integers, cached in memory after the first
 * read, and turned into the minutes elapsed since.
 */
using UnityEngine;
using System;

namespace Ads 
{
	public class AdsCtrl
	{ 
		public const string INTERSTITIAL_AD_LOADED_EVENT = "Ads.Advertisements.INTERSTITIAL_AD_LOADED_EVENT";
		public const string INTERSTITIAL_AD_FAILED_EVENT = "Ads.Advertisements.INTERSTITIAL_AD_FAILED_EVENT";
		public const string INTERSTITIAL_DID_UNLOAD_EVENT = "Ads.Advertisements.INTERSTITIAL_DID_UNLOAD_EVENT";
		public const string MOVIE_PLAYBACK_COMPLETED_EVENT = "Ads.Advertisements.MOVIE_PLAYBACK_COMPLETED_EVENT";
		
		private bool _loaded  = false;
		private bool _loadingInProgress = false;
		private string _lastInsterstitialShowTimeString = string.Empty;
		
		private AdsCtrl () {
		}
	
		private static AdsCtrl _instance = null;
	
		/// <summary>
		/// Created on the first call and handed to every caller afterwards. The constructor is
		/// private, so this is the only way to get an instance.
		/// </summary>
		public static AdsCtrl Instance () {
			if (_instance == null)
				_instance = new AdsCtrl();
			return _instance;
		}
		
		#region Public functions
		
		public void CreateBanner(iAdBannerPosition position, iAdBannerType bannerType) 
		{
		}

		public void DestroyBanner()
		{
		}

		public void LoadInterstitial()
		{
			// If a load is already under way or an ad is already loaded, the request returns at
			// once.
			if (_loadingInProgress || _loaded)
				return;

		}
		
		public bool ShowInterstitial()
		{
			return false;
		}

		/// <summary>
		/// Should be called when pre-roll (integlal) ad for the movie is about to be played
		/// </summary>
		public void PreparePrerollAds()
		{
		}

		public bool IsAvailable()
		{
			return false;
		}
		
		/// <summary>
		/// Subtracts the stored show time from the local current time. With no stored time, the
		/// fixed early default makes the result very large.
		/// </summary>
		public double LastInterstitialShowDeltaTimeInMinutes() 
		{
			DateTime lastShowTime = LastInterstitialShowDateTime();
			
			DateTime now = DateTime.Now;
			
			TimeSpan timeSpan = now - lastShowTime;
			
			return timeSpan.TotalMinutes;			
		}
		
		/// <summary>
		/// Should be called before application exit!
		/// </summary>
		public void Destroy()
		{
			// Writes pending PlayerPrefs changes to storage.
			PlayerPrefs.Save();
		}
		#endregion Public functions
		
		#region Private functions
		
		#region Date parsing local function
		private DateTime LastInterstitialShowDateTime() 
		{
			if (!PlayerPrefs.HasKey("Ads.AdsCtrl.LAST_INTERSTITIAL_SHOW_TIME"))
				return new DateTime(2000,1,1,1,1,1);

			string str;
			// Once a value is cached, later calls use it instead of reading PlayerPrefs again.
			if (_lastInsterstitialShowTimeString != string.Empty) 
				str = _lastInsterstitialShowTimeString;
			else 
			{
				str = PlayerPrefs.GetString("Ads.AdsCtrl.LAST_INTERSTITIAL_SHOW_TIME");
				_lastInsterstitialShowTimeString = str;
			}
			
			// Arguments are evaluated left to right, so the six numbers are taken as year, month,
			// day, hour, minute and second in that order.
			return new DateTime(GetNextValueFromDateTimeInString(ref str),
			                    GetNextValueFromDateTimeInString(ref str),
			                    GetNextValueFromDateTimeInString(ref str),
			                    GetNextValueFromDateTimeInString(ref str),
			                    GetNextValueFromDateTimeInString(ref str),
			                    GetNextValueFromDateTimeInString(ref str));
		}
		
		private int GetNextValueFromDateTimeInString(ref string str){
			// Takes the integer before the first comma and cuts the string just after that comma;
			// for "5,6," it returns 5 and leaves "6,". Every value, including the last, must be
			// followed by a comma; otherwise IndexOf gives -1 and Substring throws.
			int retval = int.Parse(str.Substring(0,str.IndexOf(",")));
			str = str.Substring(str.IndexOf(",")+1);
			return retval;
		}
		#endregion Date parsing local function
		
		#region GoogleMobileAdDelegate events
		
		/// <summary>
		/// Banner changed size
		/// </summary>
		private void bannerViewDidChangeEvent(bool isShowing) 
		{
			Debug.Log("bannerViewDidChangeEvent");
		}
			
		/// <summary>
		/// Intertitial successfully loaded
		/// </summary>
		private void interstitialAdLoadedEvent()
		{
			_loaded = true;
			// Clearing the in-progress flag alongside setting loaded keeps LoadInterstitial
			// refusing new requests until the ad is unloaded.
			_loadingInProgress = false;
			
			Debug.Log("interstitialAdLoadedEvent");
			
			MessengerGlobal<int>.Broadcast (INTERSTITIAL_AD_LOADED_EVENT , -1);			
		}
			
		/// <summary>
		/// Intertitial failed to load
		/// </summary>
		private void interstitalAdFailedEvent(string error)
		{
			_loaded = false;
			_loadingInProgress = false;
					
			Debug.Log("interstitalAdFailedEvent: "+error);
			
			MessengerGlobal<string>.Broadcast (INTERSTITIAL_AD_FAILED_EVENT , error);						
		}
			
		/// <summary>
		/// Interstitial unloaded and back to the app
		/// </summary>
		private void interstitialDidUnloadEvent() 
		{
			// Only the loaded flag is reset, which lets LoadInterstitial start a new load after
			// the ad is dismissed.
			_loaded = false;
			
			MessengerGlobal<int>.Broadcast (INTERSTITIAL_DID_UNLOAD_EVENT , -1);						
			
			Debug.Log("interstitialDidUnloadEvent");
		}

		/// <summary>
		/// Video ad playback completed
		/// </summary>
		private void moviePlaybackCompletedEvent() 
		{
			MessengerGlobal<int>.Broadcast (MOVIE_PLAYBACK_COMPLETED_EVENT , -1);

			Debug.Log("moviePlaybackCompletedEvent");
		}
		#endregion GoogleMobileAdDelegate events
		#endregion Private functions
	}
}
