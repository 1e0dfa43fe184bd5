/*
 * Runs the end-of-match result screen. SetWinner is the entry point and acts only once: it records
 * whether the winner is AI, builds a textured character copy in place of the placeholder animator,
 * and starts sound and animation coroutines. On a player win it marks the level finished, stores
 * the result coin reward, shows the coin-bag throw, and offers Facebook-share and video rewards.
 * Each navigation button goes through LoadNewScene unless the playgrounds-unlocked message is
 * still pending, in which case that message is shown instead. OnEnable and OnDisable pair the
 * Facebook event subscriptions, and OnEnable replays the end state when the screen is shown again
 * after SetWinner has run.
 */
using UnityEngine;
using System.Collections;
using System;
using valdetix.Sys;
using Common;
using Units.Characters;
using System.Collections.Generic;
using Common.Social;
using Prime31;
using System.Linq;
using UnityEngine.UI;
using Ads;

namespace UI.Result
{
	public class ResultCtrl : valdetix.MonoBehaviourExtend
	{
		[SerializeField]
		private Animator _characterAnimator;
		[SerializeField]
		private GameObject _playAgainBtnObj;
		[SerializeField]
		private CoinsCounter _coinsCounter;
		[SerializeField]
		private GameObject _resultBgObj;
		[SerializeField]
		private PlaygroundsUnlocked _playgroundsUnlockedScript;
		/// <summary>
		/// Placeholder model taken from _characterAnimator; CreateCharacterModel puts the new model
		/// in its place and then destroys it.
		/// </summary>
		private GameObject _characterModel;
		[SerializeField]
		private ParticleSystem _coinsParticles;
		[SerializeField]
		private GameObject _videoFunctionalityContainer;
		[SerializeField]
		private GameObject _facebookFunctionalityContainer;
		[SerializeField]
		private ParticleSystem _rewardAmountParticles;
		[SerializeField]
		private GameObject _brokenGlass;
		[SerializeField]
		private Text _fbRewardValueText;
		[SerializeField]
		private Text _advertisementRewardValueText;
		[SerializeField]
		private Animator _fbSpecialRewardAnimator;
		[SerializeField]
		private Animator _videoSpecialRewardAnimator;
		[SerializeField]
		private Animator _collectionButtonAnimator;
		[SerializeField]
		private Animator _nextLevelButtonAnimator;
		[SerializeField]
		private Animator _playAgainButtonAnimator;
		[SerializeField]
		private RectTransform _rectTransformForRestartBtnAIWinner;
		[SerializeField]
		private Button _restartBtn;
		[SerializeField]
		private List<GameObject> _objectsForDisableIfAI;
		[SerializeField]
		private List<GameObject> _objectsForEnableIfAI;

		/// <summary>
		/// Purse held in the winner's hand on a player win. StartAnimation polls it every frame
		/// until it is destroyed, and OnEnable destroys it if it is still present.
		/// </summary>
		private GameObject _coinsBag;
		private GameObject _handLocator;
		/// <summary>
		/// Head child whose local x scale reaching 2 makes StartAnimation drop the coins.
		/// </summary>
		private GameObject _notificator;
		private int _nextLevelId = 1;
		private LevelsList _levelsInfo;
		/// <summary>
		/// Read by Update. It is set only in the player-win branch of SetWinner, so after an AI win
		/// it stays 0 and Update never shows the video offer.
		/// </summary>
		private double _lastInterstitialDeltaTime;
		/// <summary>
		/// Once true, Update keeps the video container hidden even if an ad becomes available.
		/// </summary>
		private bool _videoRewardObtained;
		private bool _winnerIsAI;
		/// <summary>
		/// Makes SetWinner run once, and tells OnEnable that the result state already exists.
		/// </summary>
		private bool _winnerSet;


		/// <summary>
		/// Interstitial + Reward function
		/// </summary>
		public void ProcessPlayVideoButton()
		{
			valdetix.GameCtrl.Push(new Actions.StartSfx("Button_Click"));
			// Both branches add VideoCoinsReward to the stored coins and hide the video container,
			// so the reward is granted whether or not the interstitial is shown. The only
			// difference is that a failed interstitial creates a top banner instead. For example,
			// with 100 stored coins and a reward of 25, the counter ends at 125.
			if (AdsCtrl.Instance().ShowInterstitial() == true) {
				Debug.Log("==== INTERSTITIAL SHOW - true");
				_videoFunctionalityContainer.SetActive(false);
				_videoRewardObtained = true;
				int actualCoinsCount = valdetix.Sys.Singleton<AppStoreKit>.Instance.GetActualCoinsCount();
				Singleton<AppStoreKit>.Instance.SetActualCoinsCount(actualCoinsCount + Config.Instance.VideoCoinsReward);
				_coinsCounter.SetValue(Singleton<AppStoreKit>.Instance.GetActualCoinsCount(), false);
			}
			else {
				AdsCtrl.Instance().CreateBanner(iAdBannerPosition.Top, iAdBannerType.Banner);
				int actualCoinsCount = valdetix.Sys.Singleton<AppStoreKit>.Instance.GetActualCoinsCount();
				Singleton<AppStoreKit>.Instance.SetActualCoinsCount(actualCoinsCount + Config.Instance.VideoCoinsReward);
				_coinsCounter.SetValue(Singleton<AppStoreKit>.Instance.GetActualCoinsCount(), false);
				_videoFunctionalityContainer.SetActive(false);
				_videoRewardObtained = true;
			}
			_coinsCounter.SetValue(Singleton<AppStoreKit>.Instance.GetActualCoinsCount(), true);
		}

		public void SetWinner(int playerId, int levelNumber)
		{
			// Later calls return here, so the fanfare, the character model and the coin reward are
			// each set up only once per screen.
			if (_winnerSet == true) {
				return;
			}
			_winnerSet = true;

			PlayersController.Player player = GameController.Get().PlayersController.GetPlayer(playerId);
			_winnerIsAI = player.IsAI;

			// The fanfare starts in both branches; StartFanfareCoroutine waits 0.5 s and then
			// picks the lose or fanfare sound.
			StartForkCoroutine(StartFanfareCoroutine(_winnerIsAI));

			// AI win: swaps the two serialized object lists, stops the collection button, starts
			// the play-again button, and moves the restart button to the anchored position of the
			// AI-layout reference.
			if (player.IsAI == true) {
				CreateCharacterModel(playerId, _winnerIsAI);
				for (int i = 0; i < _objectsForEnableIfAI.Count; i++) {
					_objectsForEnableIfAI[i].SetActive(true);
				}
				for (int i = 0; i < _objectsForDisableIfAI.Count; i++) {
					_objectsForDisableIfAI[i].SetActive(false);
				}
				_collectionButtonAnimator.SetTrigger("Stop");
				_playAgainButtonAnimator.SetTrigger("Start");
				_restartBtn.GetComponent<RectTransform>().anchoredPosition = _rectTransformForRestartBtnAIWinner.anchoredPosition;
			}
			else {
				_playAgainButtonAnimator.SetTrigger("Stop");
				Singleton<AppStoreKit>.Instance.SetLevelFinished(levelNumber);
				// Only levels 6 and 30 choose an unlock type here; any other level leaves the
				// script's current value, and PlaygroundsUnlockedNeedToShow returns false while
				// that value is UNDEFINED.
				if (levelNumber == 6) {
					_playgroundsUnlockedScript.UnlockPlaygroundType = PlaygroundsUnlocked.UnlockType.FIRST_FROZEN_LAKE_SINGLEPLAYER;
				}
				else if (levelNumber == 30) {
					_playgroundsUnlockedScript.UnlockPlaygroundType = PlaygroundsUnlocked.UnlockType.FIRST_VOLCANO_SINGLEPLAYER;
				}


				// The counter first shows the pre-reward count and the reward is stored
				// afterwards. StartAnimation sets the counter to the stored total after the coin
				// drop, so with 100 coins and a reward of 50 the counter goes from 100 to 150.
				int actualCoinsCount = valdetix.Sys.Singleton<AppStoreKit>.Instance.GetActualCoinsCount();
				_coinsCounter.SetValue(actualCoinsCount, true);
				Singleton<AppStoreKit>.Instance.SetActualCoinsCount(actualCoinsCount + Config.Instance.ResultCoinsReward);

				CreateCharacterModel(playerId, _winnerIsAI);
				// The video offer starts hidden; Update may show it later, depending on the
				// interstitial delta read just below.
				_videoFunctionalityContainer.SetActive(false);

				_lastInterstitialDeltaTime = AdsCtrl.Instance().LastInterstitialShowDeltaTimeInMinutes();

				Debug.Log(" ===== UI.Result.ResultCtrl.SetWinner() - _lastInterstitialDeltaTime: " + _lastInterstitialDeltaTime);

				// Preloads an interstitial when none is available, so the video offer can appear
				// once one is ready.
				if (AdsCtrl.Instance().IsAvailable() == false) {
					AdsCtrl.Instance().LoadInterstitial();
				}

				_facebookFunctionalityContainer.SetActive(true);

				StartForkCoroutine(SpecialRewardAnimatorsStartCoroutine());
				_fbRewardValueText.text = "+" + Config.Instance.FBCoinsReward;
				_advertisementRewardValueText.text = "+" + Config.Instance.VideoCoinsReward;
			}

			// Runs for both outcomes; the AI branch of StartAnimation fires Lose at once.
			StartForkCoroutine(StartAnimation(_winnerIsAI));
		}


		/// <summary>
		/// Loads the new scene.
		/// </summary>
		public void RestartLevel()
		{
			// A pending unlock message takes priority over reloading; otherwise the scene at the
			// current loaded-level index is loaded again.
			if (PlaygroundsUnlockedNeedToShow() == true) {
				_playgroundsUnlockedScript.Show();
			}
			else {
				LoadNewScene(Application.loadedLevel);
			}
		}


		/// <summary>
		/// Loads the new scene.
		/// </summary>
		public void ProcessStartNextLevelButton()
		{
			if (PlaygroundsUnlockedNeedToShow() == true) {
				_playgroundsUnlockedScript.Show();
			}
			else {
				// The level id found is increased by one and used as the scene index. For example,
				// a result of 7 loads scene 8, and the fallback result of 1 loads scene 2.
				_nextLevelId = FindNextAvailableLevelId();
				_nextLevelId += 1;

				LoadNewScene(_nextLevelId);
			}
		}


		/// <summary>
		/// Loads the main menu.
		/// </summary>
		public void GoToMainMenu()
		{
			if (PlaygroundsUnlockedNeedToShow() == true) {
				_playgroundsUnlockedScript.Show();
			}
			else {
				LoadNewScene(Config.SCENE_MAINMENU);
			}
		}


		/// <summary>
		/// Facebook functionality.
		/// </summary>
		public void ProcessFacebookButton()
		{
			valdetix.GameCtrl.Push(new Actions.StartSfx("Button_Click"));
			// With a valid session the share dialog opens at once. Otherwise login starts, and
			// sessionOpenedEvent opens the dialog after it succeeds. Coins are granted only in
			// dialogCompletedWithUrlEvent.
			if (FacebookBinding.isSessionValid()) {
				Debug.Log("===== ShowFBShareDialog - from ProcessFacebookButton, because session is valid");
				ShowFBShareDialog();
			}
			else {
				FacebookBinding.login();
			}

			_coinsCounter.SetValue(Singleton<AppStoreKit>.Instance.GetActualCoinsCount(), true);
		}


		/// <summary>
		/// Plays only the click sound and refreshes the counter; it grants no reward.
		/// </summary>
		public void ProcessVideoButton()
		{
			valdetix.GameCtrl.Push(new Actions.StartSfx("Button_Click"));
			_coinsCounter.SetValue(Singleton<AppStoreKit>.Instance.GetActualCoinsCount(), true);
		}


		/// <summary>

		/// Loads the new scene.
		/// </summary>
		/// <param name="sceneId">Scene identifier.</param>
		private void LoadNewScene(int sceneId)
		{
			// Deactivating this object makes Unity call OnDisable, which refreshes the counter,
			// removes the Facebook handlers and destroys the banner. After that, the click sound,
			// the cloud overlay with zero delay and the scene restart are pushed, in that order.
			_resultBgObj.SetActive(false);
			this.gameObject.SetActive(false);
			valdetix.GameCtrl.Push(new Actions.StartSfx("Button_Click"));
			const float loadingScreenDelay = 0f;
			valdetix.GameCtrl.Push(new Actions.ShowUIClouds(loadingScreenDelay) {
				UseCoroutine = true
			});
			valdetix.GameCtrl.Push(new Actions.RestartScene(sceneId));
		}


		private void Awake()
		{
			// The screen starts hidden; other code activates it when the match ends.
			_brokenGlass.SetActive(false);
			this.gameObject.SetActive(false);
		}


		private void Update()
		{
			// The video offer is shown only when the delta read in SetWinner is above 5, no video
			// reward has been taken yet, and an ad is available.
			if (_lastInterstitialDeltaTime > 5) {
				_videoFunctionalityContainer.SetActive(_videoRewardObtained == false &&
				AdsCtrl.Instance().IsAvailable());
			}
		}


		/// <summary>
		/// Creates the character model.
		/// </summary>
		/// <param name="playerId">Player identifier.</param>
		/// <param name="winnerIsAI">If set to <c>true</c> winner is AI.</param>
		private void CreateCharacterModel(int playerId, bool winnerIsAI)
		{
			// An AI winner always uses player id 1 both for the character name and for the
			// material child name.
			int actualPlayerId = playerId;
			_characterModel = _characterAnimator.gameObject;

			if (winnerIsAI == true) {
				actualPlayerId = 1;
			}

			string characterName = valdetix.Sys.Singleton<AppStoreKit>.Instance.GetActualCharacter(actualPlayerId);
			string path = "Models/Characters/" + characterName + "/" + characterName;
			GameObject newCharacter = Instantiate(Resources.Load(path)) as GameObject;
			RemoveCloneFromName(newCharacter);
			path = "Prefabs/Common/Materials/Characters/" + characterName + "Materials";
			GameObject materialsContainer = Instantiate(Resources.Load(path)) as GameObject;
			// The body material comes from the child named after the player id. Renderers whose
			// object name contains lowercase "shadow" get the shadow material, and every other
			// renderer gets the body material.
			Material bodyMat = materialsContainer.transform.Find("" + actualPlayerId).renderer.material;
			Material shadowMat = materialsContainer.transform.Find("Shadow").renderer.material;

			Renderer[] renderers = newCharacter.GetComponentsInChildren<Renderer>();
			for (int i = 0; i < renderers.Length; i++) {
				if (renderers[i].gameObject.name.IndexOf("shadow") != -1) {
					renderers[i].material = shadowMat;
				}
				else {
					renderers[i].material = bodyMat;
				}
			}

			// The model prefab must contain these exact bone paths; if either is missing, Find
			// returns null and the .gameObject access throws.
			_handLocator = newCharacter.transform.Find("Root/HIPS/spine/chest/shoulders_R/arm_R/forearm_R/hand_loc_R").gameObject;
			_notificator = newCharacter.transform.Find("Root/HIPS/spine/chest/neck/head/notification").gameObject;

			// Only the first child of the hand, if there is one, is removed, which leaves the hand
			// free for the purse or the AI weapon.
			if (_handLocator.transform.childCount > 0) {
				Transform weaponChild = _handLocator.transform.GetChild(0);
				if (weaponChild != null) {
					Destroy(weaponChild.gameObject);
				}
			}

			// The purse is placed at the hand's origin with no rotation. This check reads the
			// _winnerIsAI field, which SetWinner assigns before calling this method.
			if (_winnerIsAI == false) {
				_coinsBag = Instantiate(Resources.Load("Prefabs/Units/Purse")) as GameObject;

				_coinsBag.transform.parent = _handLocator.transform;
				_coinsBag.transform.localPosition = Vector3.zero;
				_coinsBag.transform.localRotation = Quaternion.identity;
			}

			// Copies the placeholder's parent and its local position, scale and rotation, so the
			// new model stands exactly where the placeholder was.
			newCharacter.transform.parent = _characterModel.transform.parent;
			newCharacter.transform.localPosition = _characterModel.transform.localPosition;
			newCharacter.transform.localScale = _characterModel.transform.localScale;
			newCharacter.transform.localRotation = _characterModel.transform.localRotation;

			// The placeholder's controller is reused, and _characterAnimator is pointed at the new
			// model so that later triggers in StartAnimation and OnEnable reach it.
			Animator animator = newCharacter.GetComponent<Animator>();
			animator.runtimeAnimatorController = _characterAnimator.runtimeAnimatorController;

			_characterAnimator = animator;

			if (winnerIsAI == true) {
				// Looks for the scene Character whose PlayerId equals the id in use (1 for AI),
				// and moves the first child of its weapons locator into the new model's hand at
				// unit scale. This needs such a Character under GObjects/Characters, because
				// character is null otherwise.
				GameObject characters = GameObject.Find("GObjects/Characters");
				Character[] allCharacters = characters.GetComponentsInChildren<Character>();
				Character character = null;

				for (int ch = 0; ch < allCharacters.Length; ch++) {
					if (allCharacters[ch].PlayerId == actualPlayerId) {
						character = allCharacters[ch];
						break;
					}
				}

				character.SetWeaponMaterialForResult();
				// Add weapon to hand for AI Winner
				GameObject weapon = character.WeaponsLocator.transform.GetChild(0).gameObject;
				GameObject handloc = newCharacter.transform.Find(
					"Root/HIPS/spine/chest/shoulders_R/arm_R/forearm_R/hand_loc_R").gameObject;
				weapon.transform.parent = handloc.transform;
				weapon.transform.localPosition = Vector3.zero;
				weapon.transform.localRotation = Quaternion.identity;
				weapon.transform.localScale = Vector3.one;
			}

			// The copy keeps no Character component. The placeholder and the materials container
			// are destroyed once their parts have been taken.
			Destroy(newCharacter.GetComponent<Character>());
			Destroy(_characterModel);
			Destroy(materialsContainer);
		}


		private LevelsList LevelsInfo()
		{
			// Looked up by object name on first use and cached afterwards.
			if (_levelsInfo == null) {
				GameObject levelsInfoContainer = GameObject.Find("LevelsInfo");
				_levelsInfo = levelsInfoContainer.GetComponent<LevelsList>();
			}

			return _levelsInfo;
		}


		private int FindNextAvailableLevelId()
		{
			// Reads the digits after "ID_" in the scene name, so a scene named "Level_ID_12" gives
			// 12. Text that is not a number after the marker makes int.Parse throw.
			string loadedLevelName = Application.loadedLevelName;
			int levelId = int.Parse(loadedLevelName.Substring(loadedLevelName.IndexOf("ID_") + 3));

			// Ids equal to or greater than the number of entries fall back to 1, as does an id
			// with no matching entry below.
			if (levelId >= LevelsInfo().InfoList.Count) {
				return 1;
			}

			bool currentLevelInfoWasFound = false;
			LevelsList.LevelInfo currentLevelInfo = LevelsInfo().InfoList.Find(x => x.LevelId == levelId);
			if (currentLevelInfo == null) {
				return 1;
			}
            
			// Scans the entries after the current one in list order and returns the first
			// available level with the same PlayersCount. For example, with the current id 4 (2
			// players) followed by 5 (1 player) and 6 (2 players, available), the result is 6.
			for (int i = 0; i < LevelsInfo().InfoList.Count; i++) {
				if (LevelsInfo().InfoList[i] == currentLevelInfo) {
					currentLevelInfoWasFound = true;
					continue;
				}
                
				if (currentLevelInfoWasFound == false) {
					continue;
				}

				if (LevelsInfo().IsLevelAvailable(LevelsInfo().InfoList[i].LevelId) &&
					currentLevelInfo.PlayersCount == LevelsInfo().InfoList[i].PlayersCount) {
					return LevelsInfo().InfoList[i].LevelId;
				}
			}

			// No later entry matched, so the result falls back to 1.
			return 1;
		}


		private IEnumerator StartFanfareCoroutine(bool winnerIsAI)
		{
			yield return new WaitForSeconds(0.5f);
			if (winnerIsAI == true) {
				valdetix.GameCtrl.Push(new Actions.StartSfx("Result_Lose"));
			}
			else {
				valdetix.GameCtrl.Push(new Actions.StartSfx("Result_Fanfare"));
			}
		}


		/// <summary>
		/// Starts the reward and button highlight animations one after another, with a random delay
		/// of 0 to 1 s before each. Levels 1 and 2 highlight the next-level button; later levels
		/// highlight the collection button, and the other of the two is stopped.
		/// </summary>
		private IEnumerator SpecialRewardAnimatorsStartCoroutine()
		{
			int levelId = GetLevelNumber();

			float delay = UnityEngine.Random.Range(0, 1.0f);
			if ( _facebookFunctionalityContainer.activeInHierarchy == true ) {
				// The float Random.Range can return 0, and in that case no wait is added.
				if (delay > 0) {
					yield return new WaitForSeconds(delay);
				}
				_fbSpecialRewardAnimator.SetTrigger("Start");
			}

			if (_videoFunctionalityContainer.activeInHierarchy == true) {
				delay = UnityEngine.Random.Range(0, 1.0f);
				if (delay > 0) {
					yield return new WaitForSeconds(delay);
				}
				_videoSpecialRewardAnimator.SetTrigger("Start");
			}

			if ( levelId <= 2 ) {
				if (_nextLevelButtonAnimator != null && _nextLevelButtonAnimator.gameObject.activeInHierarchy == true) {
					if (_collectionButtonAnimator != null) {
						_collectionButtonAnimator.SetTrigger("Stop");
					}
					delay = UnityEngine.Random.Range(0, 1.0f);
					if (delay > 0) {
						yield return new WaitForSeconds(delay);
					}
					_nextLevelButtonAnimator.SetTrigger("Start");
				}
			}
			else {
				if (_collectionButtonAnimator != null && _collectionButtonAnimator.gameObject.activeInHierarchy == true) {
					if (_nextLevelButtonAnimator != null) {
						_nextLevelButtonAnimator.SetTrigger("Stop");
					}
					delay = UnityEngine.Random.Range(0, 1.0f);
					if (delay > 0) {
						yield return new WaitForSeconds(delay);
					}
					_collectionButtonAnimator.SetTrigger("Start");
				}
			}
		}

		/// <summary>
		/// Facebook handlers are attached only while the screen is enabled. When the screen is
		/// shown again after SetWinner, the final state is replayed. On a player win, destroying a
		/// leftover purse ends StartAnimation's polling loop without the coin-drop effects.
		/// </summary>
		private void OnEnable()
		{
			FacebookManager.sessionOpenedEvent += sessionOpenedEvent;
			FacebookManager.loginFailedEvent += loginFailedEvent;
			FacebookManager.dialogCompletedWithUrlEvent += dialogCompletedWithUrlEvent;
			FacebookManager.dialogFailedEvent += dialogFailedEvent;
			FacebookManager.graphRequestCompletedEvent += graphRequestCompletedEvent;
			FacebookManager.graphRequestFailedEvent += facebookCustomRequestFailed;
			FacebookManager.facebookComposerCompletedEvent += facebookComposerCompletedEvent;
			FacebookManager.reauthorizationFailedEvent += reauthorizationFailedEvent;
			FacebookManager.reauthorizationSucceededEvent += reauthorizationSucceededEvent;
			FacebookManager.shareDialogFailedEvent += shareDialogFailedEvent;
			FacebookManager.shareDialogSucceededEvent += shareDialogSucceededEvent;

			if (_winnerSet == true) {
				if (_winnerIsAI == true) {
					_collectionButtonAnimator.SetTrigger("Stop");
					_characterAnimator.SetTrigger("Lose");
				}
				else {
					_characterAnimator.SetTrigger("ForcedEnd");
					_playAgainButtonAnimator.SetTrigger("Stop");
					if (_coinsBag) {
						Destroy(_coinsBag);
						_coinsBag = null;
					}
				}
			}
		}

		/// <summary>
		/// The counter is refreshed to the stored total before the handlers are removed, in the
		/// same order OnEnable added them, and the banner is destroyed.
		/// </summary>
		private void OnDisable()
		{
			_coinsCounter.SetValue(Singleton<AppStoreKit>.Instance.GetActualCoinsCount(), true);

			FacebookManager.sessionOpenedEvent -= sessionOpenedEvent;
			FacebookManager.loginFailedEvent -= loginFailedEvent;
			FacebookManager.dialogCompletedWithUrlEvent -= dialogCompletedWithUrlEvent;
			FacebookManager.dialogFailedEvent -= dialogFailedEvent;
			FacebookManager.graphRequestCompletedEvent -= graphRequestCompletedEvent;
			FacebookManager.graphRequestFailedEvent -= facebookCustomRequestFailed;
			FacebookManager.facebookComposerCompletedEvent -= facebookComposerCompletedEvent;
			FacebookManager.reauthorizationFailedEvent -= reauthorizationFailedEvent;
			FacebookManager.reauthorizationSucceededEvent -= reauthorizationSucceededEvent;
			FacebookManager.shareDialogFailedEvent -= shareDialogFailedEvent;
			FacebookManager.shareDialogSucceededEvent -= shareDialogSucceededEvent;

			AdsCtrl.Instance().DestroyBanner();
		}

		/// <summary>
		/// The error and info handlers from here on only log, except sessionOpenedEvent and
		/// dialogCompletedWithUrlEvent.
		/// </summary>
		private void loginFailedEvent(P31Error error)
		{
			Debug.Log("Facebook login failed: " + error);
		}

		private void dialogFailedEvent(P31Error error)
		{
			Debug.Log("dialogFailedEvent: " + error);
		}

		private void facebokDialogCompleted()
		{
			Debug.Log("facebokDialogCompleted");
		}


		private void graphRequestCompletedEvent(object obj)
		{
			Debug.Log("graphRequestCompletedEvent");
			Utils.logObject(obj);
		}

		private void facebookCustomRequestFailed(P31Error error)
		{
			Debug.Log("facebookCustomRequestFailed failed: " + error);
		}

		private void facebookComposerCompletedEvent(bool didSucceed)
		{
			Debug.Log("facebookComposerCompletedEvent did succeed: " + didSucceed);
		}


		private void reauthorizationSucceededEvent()
		{
			Debug.Log("reauthorizationSucceededEvent");
		}

		private void reauthorizationFailedEvent(P31Error error)
		{
			Debug.Log("reauthorizationFailedEvent: " + error);
		}

		private void shareDialogFailedEvent(P31Error error)
		{
			Debug.Log("shareDialogFailedEvent: " + error);
		}

		private void shareDialogSucceededEvent(Dictionary<string, object> dict)
		{
			Debug.Log("shareDialogSucceededEvent");
			Utils.logObject(dict);
		}

		/// <summary>
		/// A successful login continues the share flow started in ProcessFacebookButton.
		/// </summary>
		private void sessionOpenedEvent()
		{
			Debug.Log("Successfully logged in to Facebook");
			Debug.Log("===== ShowFBShareDialog - from sessionOpenedEvent after succeded login");
			ShowFBShareDialog();
		}

		/// <summary>
		/// A completed share plays the coin particles, hides the Facebook offer and adds
		/// FBCoinsReward to the stored coins.
		/// </summary>
		private void dialogCompletedWithUrlEvent(string url)
		{
			Debug.Log("dialogCompletedWithUrlEvent");
			_coinsParticles.Play();
			_facebookFunctionalityContainer.SetActive(false);
			int actualCoinsCount = valdetix.Sys.Singleton<AppStoreKit>.Instance.GetActualCoinsCount();
			Singleton<AppStoreKit>.Instance.SetActualCoinsCount(actualCoinsCount + Config.Instance.FBCoinsReward);
			_coinsCounter.SetValue(Singleton<AppStoreKit>.Instance.GetActualCoinsCount(), false);
		}

		private void ShowFBShareDialog()
		{
			// The integer Random.Range excludes its upper bound, so the image index is between 0
			// and 19.
			int imageIndex = UnityEngine.Random.Range(0, 20);
			string imageUrl = "http://www.gamestudio.example/Projects/Lilows2/HomePage/Resources/Wallpaper_" + imageIndex + "_small.png";

			var properties = new Dictionary<string, object>()
			{
				{ "link", "http://www.gamestudio.example/games/the-lillows-2" },
				{ "name", "The Lilows 2" },
				{ "picture", imageUrl },
				{ "caption", string.Empty },
				{ "description", "Let`s play The Lilows 2!" }
			};
			FacebookBinding.showFacebookShareDialog(properties);
		}


		/// <summary>
		/// For a player win this runs the throw sequence. It waits 1.5 s, fires AddCoins, and then
		/// starts the throw sound, which ThrowSfxCoroutine delays by 0.35 s. Next it polls each
		/// frame until the purse is gone. Finally it waits 0.7 s, updates the counter, and if
		/// needed shows the unlock message once the counter stops.
		/// </summary>
		private IEnumerator StartAnimation(bool winnerIsAI)
		{
			if (winnerIsAI == true) {
				_characterAnimator.SetTrigger("Lose");
			}
			else {
				yield return new WaitForSeconds(1.5f);

				_characterAnimator.SetTrigger("AddCoins");

				yield return new WaitForEndOfFrame();

				StartForkCoroutine(ThrowSfxCoroutine());

				// The drop happens in the frame where the animated notificator's x scale reaches
				// 2; if it never does, the loop ends only when OnEnable destroys the purse.
				while (_coinsBag != null) {
					if (_coinsBag != null) {
						if (_notificator.transform.localScale.x >= 2) {
							_coinsParticles.Play();
							_rewardAmountParticles.Play();
							valdetix.GameCtrl.Push(new Actions.StartSfx("Result_CoinsDrop"));
							Destroy(_coinsBag);
							_coinsBag = null;
						}
					}
					yield return null;
				}

				yield return new WaitForSeconds(0.7f);

				_coinsCounter.SetValue(Singleton<AppStoreKit>.Instance.GetActualCoinsCount(), false);

				if (PlaygroundsUnlockedNeedToShow() == true) {
					yield return new WaitForSeconds(1.0f);
					// Waits for the counter animation to finish so the unlock message does not
					// cover it.
					while (_coinsCounter.InProgress == true) {
						yield return null;
					}
					_playgroundsUnlockedScript.Show();
				}
			}
		}


		/// <summary>
		/// Uses the same "ID_" parsing as FindNextAvailableLevelId.
		/// </summary>
		private int GetLevelNumber()
		{
			string loadedLevelName = Application.loadedLevelName;
			int levelId = int.Parse(loadedLevelName.Substring(loadedLevelName.IndexOf("ID_") + 3));

			return levelId;
		}


		/// <summary>
		/// There is one PlayerPrefs flag per unlock type; it is created as 0 and saved the first
		/// time it is checked. The method returns true while the stored flag is 0.
		/// </summary>
		private bool PlaygroundsUnlockedNeedToShow()
		{
			if (_playgroundsUnlockedScript.UnlockPlaygroundType == PlaygroundsUnlocked.UnlockType.UNDEFINED) {
				return false;
			}

			if (PlayerPrefs.HasKey("PLAYGROUNDS_UNLOCKED_MESSAGE_SHOWED_" + _playgroundsUnlockedScript.UnlockPlaygroundType) == false) {
				PlayerPrefs.SetInt("PLAYGROUNDS_UNLOCKED_MESSAGE_SHOWED_" + _playgroundsUnlockedScript.UnlockPlaygroundType, 0);
				PlayerPrefs.Save();
			}

			if (PlayerPrefs.GetInt("PLAYGROUNDS_UNLOCKED_MESSAGE_SHOWED_" + _playgroundsUnlockedScript.UnlockPlaygroundType) == 0) {
				return true;
			}

			return false;
		}

		private IEnumerator ThrowSfxCoroutine()
		{
			yield return new WaitForSeconds(0.35f);
			valdetix.GameCtrl.Push(new Actions.StartSfx("Result_Throw"));
		}
	}
}
