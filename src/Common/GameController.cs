/*
 * Runs one match in a hex-board scene. InternalInit sets up health bars from each player's active
 * bombs, finds the play area and players controller, picks the starting player and subscribes to
 * global messenger events. StartCoroutine then plays the opening sequence: character swap and
 * ordering, camera move, castle bridges, characters leaving the castle, the starter vote and
 * optional shuffles. It ends by activating the characters and starting the round timer. Afterwards
 * Update forces a move when round time runs out, and message handlers stop, reset, pause and
 * resume the timer around player changes, twisters, pause requests and the game end. Static
 * helpers reach the controller through Get(), which resolves it once and caches it, together with
 * cached hexagon lists, until Reset() clears them.
 */
using UnityEngine;
using valdetix;

using Common;
using Playground;
using Playground.Hexagons;
using Units.Characters;
using Units.Collectables;
using UI;
using GOE;
using valdetix.Sys;
using valdetix.Utils;

using System.Collections;
using System.Collections.Generic;

using AI;

using Actions;

namespace Common {
	/// <summary>
	/// State is compared against ControllerState values cast to int. Once it is GAME_FINISHED,
	/// timer restarts, time text updates and later health-bar endings are all ignored.
	/// </summary>
	public class GameController : GameCtrl {
		#region Local members
		public enum ControllerState {
			GAME_STARTING, GAME_IN_PROGRESS, GAME_FINISHED
		}

		[SerializeField]  private int _forcedVoteWinner = -1;  // tato hodnota urcuje indext hrace, ktery zvitezi pri hlasovani, na znak startu hry.  -1 - ignorovana (standardni rezim - random hlasovani)

		private PlayArea _playground = null;
		private PlayersController _playersController = null;
		[SerializeField]  private GameUICtrl _gameUICtrl = null;
		[SerializeField]  private GameObject _UI = null;
		[SerializeField]  private Timer _timer = null;
		[SerializeField]  private CameraCtrl _cameraCtrl = null;
		[SerializeField]  private CloudsUICtrl _cloudsCtrl = null;
		/// <summary>
		/// Seconds waited in StartCoroutine after the characters are ordered and before the camera
		/// move; zero or less skips the wait.
		/// </summary>
		[SerializeField]  private float _startingDelay = 0;
		/// <summary>
		/// When true, Update never forces a move on timeout, though the time text keeps updating.
		/// </summary>
		[SerializeField]  private bool _ignoreTimer = false;
		/// <summary>
		/// Extra wait before the start-of-game character shuffle; it is used only when Config
		/// enables that shuffle.
		/// </summary>
		[SerializeField]  private float _shuffleCharactersDelay = 0;
		/// <summary>
		/// Target music volume applied at the start of StartCoroutine with a 0.5 fade argument.
		/// </summary>
		private float _musicVolume = 0.1f;

		[HideInInspector, SerializeField]  private GameObject _mechanismsContainer = null;
		/// <summary>
		/// StartCoroutine polls every bridge's InProgress after broadcasting OPEN_CASTLE_BRIDGE and
		/// waits until none is busy.
		/// </summary>
		[HideInInspector, SerializeField]  private List<CastleBridge> _castleBridges = null;
		[HideInInspector, SerializeField]  private Camera _camera = null;
		
		private int _movementsCount = 0;
		private bool _objectsTouchDisabled = false;
		/// <summary>
		/// Set by MoveProcessed when the move hands the turn to another player; cleared again in
		/// PlayerChangedEnd.
		/// </summary>
		private bool _nextPlayerActionInProgress = false;
		
		/// <summary>
		/// Static caches shared by all static helpers; they stay filled until Reset() clears them.
		/// </summary>
		private static List<Hexagon> _allHexagonsScripts = null;
		private static List<HexArrows> _arrowsHexagonsScripts = null;
		private static GameController _instance = null;

		private PlayArea.IslandType _islandType = PlayArea.IslandType.GREEN;
		private LevelsList.LevelInfo _levelInfo = null;
		/// <summary>
		/// Registered characters; AddCharacterScript keeps them unique, and CharactersList hands
		/// out copies of this list.
		/// </summary>
		private List<Character> _characters = null;  // potreba pro: deaktivace vsech charakteru na zacatku, focus kamery na sudeho charakteru
		private GameObject _bombsContainer = null;
		private int _previousTime = -1;
		private int _actualLevelId = -1;

		/// <summary>
		/// Twisters currently twisting; the round timer stays paused while this list is non-empty.
		/// </summary>
		private List<Twister> _twistingTwisters = null;
		#endregion

		#region External members
		public CameraCtrl CamCtrl { get { return _cameraCtrl; } }
		public PlayArea Playground { get { return _playground; } }
		public PlayersController PlayersController { get { return _playersController; } }
		public GameObject MechanismsContainer { get { return _mechanismsContainer; } }
		public GameUICtrl GameUICtrl { get { return _gameUICtrl; } }
		
		public bool Paused { get; private set; }
		public bool CatapultSequenceInProgress { get; private set; }
		/// <summary>
		/// True only while at least one twister has reported start and not yet end.
		/// </summary>
		public bool TwisterSequenceInProgress { get { return _twistingTwisters != null && _twistingTwisters.Count > 0; } }
		public CloudsUICtrl CloudsCtrl { get { return _cloudsCtrl; } }
		public Camera MainCamera { get { return _camera; } }
		public bool SomeArrowIsUp { get; private set; }
		
		public int ForcedVoteWinner { get { return _forcedVoteWinner; }  set { _forcedVoteWinner = value; } }
		public PlayArea.IslandType IslandType { get { return _islandType; }  private set { _islandType = value; } }
		public int MovementsCount { get { return _movementsCount; } }
		public bool ObjectsTouchDisabled { get { return _objectsTouchDisabled; } }
		public bool TimerIgnored { get { return _ignoreTimer; } }
		public float MusicVolume { get { return _musicVolume; } }
		public bool NextPlayerActionInProgress { get { return _nextPlayerActionInProgress; } }
		/// <summary>
		/// Parsed from the loaded scene name and cached. For example, "Level_ID_5" contains
		/// "Level_ID", the text after "ID_" is "5", so the id is 5. A name without "Level_ID"
		/// returns -1 and the parse is retried on the next access.
		/// </summary>
		public int ActualLevelId {
			get {
				if(_actualLevelId == -1) {
					string levelName = Application.loadedLevelName;

					if(levelName.IndexOf("Level_ID") == -1) {
						_actualLevelId = -1;

						return _actualLevelId;
					}

					string id = levelName.Substring(levelName.IndexOf("ID_") + 3);
					_actualLevelId = int.Parse(id);
				}

				return _actualLevelId;
			}
		}
		/// <summary>
		/// Looked up by path on first use; if the find returns null, it is retried on each later
		/// access.
		/// </summary>
		public GameObject BombsContainer {
			get {
				if(_bombsContainer == null) {
					_bombsContainer = GameObject.Find("GObjects/Bombs");
				}

				return _bombsContainer;
			}
		}
		/// <summary>
		/// Finds or instantiates the LevelsInfo object and picks the entry whose LevelId equals
		/// ActualLevelId. If no entry matches, null is returned and the search repeats on the next
		/// access.
		/// </summary>
		public LevelsList.LevelInfo LevelInfo {
			get {
				if(_levelInfo == null) {
					GameObject infoList = GameObject.Find("LevelsInfo");

					if(!infoList) {
						// vytvorit novou instanci LevelsInfoListu:
						infoList = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Common/LevelsInfo"));
						infoList.RemoveCloneFromName();
					}

					LevelsList levelsList = infoList.GetComponent<LevelsList>();
					_levelInfo = levelsList.InfoList.Find(x => { return x.LevelId == ActualLevelId; });

					// The island type only follows the level entry when one exists; otherwise it
					// stays GREEN.
					if(_levelInfo != null) {
						_islandType = _levelInfo.IslandType;
					}
				}

				return _levelInfo;
			}
		}
		#endregion
		#region Static
		public static Camera GameCamera() {
			return Get().MainCamera;
		}

		/// <summary>
		/// Resolves the controller by pushing a GetGameController action through GameCtrl and
		/// reading its result. A null result leaves the cache empty, so this returns null and
		/// retries on the next call.
		/// </summary>
		public static GameController Get() {
			if(_instance == null) {
				var gameControllerAction = new GetGameController();
				GameCtrl.Push(gameControllerAction);
				if(gameControllerAction.Result != null) {
					_instance = (gameControllerAction.Result as GetGameControllerResult).Controller;
				}
			}

			return _instance;
		}
	
		public static PlayersController.Player ActualPlayer() {
			return Get().PlayersController.GetActualPlayer;
		}
	
		public static Hexagon RandomizedNormalFreeHexagon(bool withFreeNeighbor, bool skipSpawnPoints) {
			return Get().Playground.GetNormalFreeHexagon(withFreeNeighbor, skipSpawnPoints);
		}

		/// <summary>
		/// Caches the first list the playground returns; later calls reuse it even if the
		/// playground changes, until Reset().
		/// </summary>
		public static List<Hexagon> HexagonScripts() {
			if(_allHexagonsScripts == null) {
				_allHexagonsScripts = Get().Playground.HexagonScripts;
			}
			
			return _allHexagonsScripts;
		}

		/// <summary>
		/// Built once by filtering the cached hexagons to the ARROWS type and casting each one to
		/// HexArrows.
		/// </summary>
		public static List<HexArrows> HexArrowsScripts() {
			if(_arrowsHexagonsScripts == null) {
				_arrowsHexagonsScripts = new List<HexArrows>();
				List<Hexagon> hexagons = HexagonScripts();

				for(int i = 0; i < hexagons.Count; i++) {
					if(hexagons[i].Definition.HexagonType == Hexagon.HexagonType.ARROWS) {
						_arrowsHexagonsScripts.Add(hexagons[i] as HexArrows);
					}
				}
			}

			return _arrowsHexagonsScripts;
		}

		/// <summary>
		/// Places a powerup on the given hexagon or, if none is given, on a random free normal
		/// hexagon that skips spawn points. It reuses powerupObject or instantiates a prefab,
		/// parents the object under powerupsContainer, applies the data and the destroy callback,
		/// registers it and then moves it onto the hexagon.
		/// </summary>
		public static void CreatePowerup(string powerupName, List<Units.Collectables.Powerup.Data> powerupsData,
			GameObject powerupsContainer, GameObject powerupObject = null, HexNormal hexagon = null, Callback<Units.Collectables.Powerup> registerPowerupCallback = null, Callback<Units.Collectables.Powerup> unregisterPowerupCallback = null
		) {
			// pozice
			Hexagon hexagonForPos = null;
			Units.Collectables.Powerup.Data data = powerupsData.Find(x => { return x.Name == powerupName; });

			if(hexagon != null) {
				hexagonForPos = hexagon;
			}
			else {
				hexagonForPos = Get().Playground.GetNormalFreeHexagon(false, true);
			}

			if(hexagonForPos == null) return;  // hexagon nenalezen, nelze umistovat poversup


			GameObject powerupModel;

			if(powerupObject != null) {
				powerupModel = powerupObject;
			}
			else {
				// The prefab is loaded by the data's name, so powerupName must match an entry in
				// powerupsData.
				powerupModel = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Powerups/" + data.Name));
			}


			powerupModel.transform.parent = powerupsContainer.transform;

			Powerup powerupScript = powerupModel.GetComponent<Powerup>();
			powerupScript.gameObject.RemoveCloneFromName();

			// The respawn sound plays only for powerups that were not on the board from the start.
			if(! powerupScript.OnPlaygroundAtBeginning) {
				GameCtrl.Push(new Actions.StartSfx("Powerup_Respawn"));
			}

			powerupScript.SetPowerupData(data);
			powerupScript.SetOnDestroyDelegate(unregisterPowerupCallback);

			// Registration happens before MoveToHexagon, so the callback sees the powerup before
			// it reaches its position.
			if(registerPowerupCallback != null)  registerPowerupCallback(powerupScript);

			powerupScript.MoveToHexagon(hexagonForPos, true);
		}
		#endregion
		#region Methods
		public void DisableObjectsTouch() {
			_objectsTouchDisabled = true;
		}

		public void EnableObjectsTouch() {
			_objectsTouchDisabled = false;
		}

		/// <summary>
		/// Clears the cached instance and hexagon lists, so the next Get() and hexagon queries
		/// resolve them again.
		/// </summary>
		public void Reset() {
			_instance = null;

			if(_allHexagonsScripts != null) {
				_allHexagonsScripts.Clear();
				_allHexagonsScripts = null;
			}

			if(_arrowsHexagonsScripts != null) {
				_arrowsHexagonsScripts.Clear();
				_arrowsHexagonsScripts = null;
			}
		}

		public void IncrementMovementsCount() {
			++_movementsCount;
		}

		/// <summary>
		/// Walks detonator hexagons owned by the character's player, optionally only the selected
		/// ones. The visual hint is shown only when the current player, not the character's owner,
		/// is human.
		/// </summary>
		public static void HintPlaceBomb(Character character, bool showArrow, bool onlyOnSelectedHexagon) {
			List<Hexagon> hexagons = Get().Playground.HexagonScripts;


			for(int i = 0; i < hexagons.Count; i++) {
				if(hexagons[i].Definition.HexagonType != Hexagon.HexagonType.DETONATOR || hexagons[i].Definition.PlayerId != character.PlayerId || (onlyOnSelectedHexagon && ! hexagons[i].Selectable.IsSelected))  continue;

				PlayersController.Player actualPlayer = Get().PlayersController.GetActualPlayer;

				if(! actualPlayer.IsAI) {
					(hexagons[i] as HexDetonator).ShowVisualHintForDetonate();
				}
			}
		}

		/// <summary>
		/// Pokud je na nektere bombe, ktera je umistena na hexagonu s detonatorem, charakter s platnym tahem na detonatoru (dostupna cil zvyraznena - zelena), pak tato bomba oznaci odkaz jump na zvyraznenem (zelenem) hexagonu.
		/// </summary>
		public static void HintCollectBomb() {
			// A bomb counts only when it sits on a detonator and belongs to the current player.
			// Its hint runs when its hexagon is among the currently highlighted targets, at most
			// once per bomb because of the break.
			PlayersController.Player actualPlayer = Get().PlayersController.GetActualPlayer;
			List<Hexagon> hexagons = Get().Playground.HexagonScripts;


			for(int i = 0; i < hexagons.Count; i++) {
				if(hexagons[i].Definition.HexagonType != Hexagon.HexagonType.DETONATOR)  continue;  // jen na detonatorech

				Bomb bomb = hexagons[i].AttachedUnit<Bomb>();  // na detonatoru je bomba?

				if(bomb == null || (bomb != null && bomb.PlayerId != actualPlayer.Id))  continue;  // netestovat na bombe, ktera neni na detonatoru nebo je bomba patrici jinemu hraci nez je aktual

				List<Hexagon> hightlightedHexagons = Get().Playground.GetHighlightedHexagons();  // aktual pouze zvyraznene (highlight) hexagony, ktere jsou platnym cilem pro aktualni charakter

				for(int j = 0; j < hightlightedHexagons.Count; j++) {
					if(hightlightedHexagons[j] == bomb.ActualHexagon) {
						// lze bombu umistit na aktualne platny cil; projit vsechny stitky a zasignalizovat svietici artefakty
						bomb.ProcessJumpingHint();

						break;
					}
				}
			}
		}

		public void ShowUIClouds(float delay) {
			_cloudsCtrl.Show(delay);
		}

		public void HideUIClouds(float delay) {
			_cloudsCtrl.Hide(delay);
		}

		public void PauseTimer() {
			_timer.PauseCounting();
		}

		public void UnpauseTimer() {
			// Once the game has finished, the timer is never restarted by pause, twister or
			// player-change handlers.
			if(State == (int)ControllerState.GAME_FINISHED) return;

			_timer.StartCounting();
		}

		public void ResetTimer() {
			_timer.ResetCounting();
		}

		/// <summary>
		/// Seconds left in the round. For example, RoundTime 30 and ActualTime 12.5 give 17.5; the
		/// result goes negative after a timeout.
		/// </summary>
		public float RemainingTime() {
			return Config.Instance.RoundTime - _timer.ActualTime;
		}

		/// <summary>
		/// Returns a new list so callers such as StartCoroutine can remove entries without changing
		/// the registered set.
		/// </summary>
		public List<Character> CharactersList() {
			List<Character> copy = new List<Character>();

			for(int i = 0; i < _characters.Count; i++) {
				copy.Add(_characters[i]);
			}

			return copy;
		}

		/// <summary>
		/// Creates the list lazily and ignores a character that is already registered.
		/// </summary>
		public void AddCharacterScript(Character character) {
			if(_characters == null) _characters = new List<Character>();

			if(_characters.Find(x => x == character) == null) {
				_characters.Add(character);
			}
		}

		public void RemoveCharacterScript(Character character) {
			if(_characters == null) return;
			if(_characters.Find(x => x == character)) {
				_characters.Remove(character);
			}
		}
		#endregion

		#region Common message protocol
		/// <summary>
		/// Runs the setup that must come before StartCoroutine. It sets health bars, background
		/// colour, playground and players references and the starting player, and adds every
		/// listener that OnDestroy removes.
		/// </summary>
		protected override void InternalInit() {
			_UI.SetActive(true);

			SomeArrowIsUp = false;
			CatapultSequenceInProgress = false;
			GameObject bombs = GameObject.Find("GObjects/Bombs");
			Bomb bomb = null;
			Dictionary<int, int> bombsCounts = new Dictionary<int, int>();
			
			// Counts are kept only for player ids 0 to 3; every bomb's PlayerId and every health
			// bar's PlayerId are used as keys here.
			bombsCounts.Add(0, 0);
			bombsCounts.Add(1, 0);
			bombsCounts.Add(2, 0);
			bombsCounts.Add(3, 0);

			for(int i = 0; i < bombs.transform.childCount; ++i) {
				bomb = bombs.transform.GetChild(i).GetComponent<Bomb>();

				// Only bombs active in the hierarchy count as a player's starting bombs.
				if(bomb.gameObject.activeInHierarchy) {
					++bombsCounts[bomb.PlayerId];  // vypocet startovacich bomb pro hrace
				}
			}
			
			for(int i = 0; i < this.GameUICtrl.HealthBars.Count; ++i) {
				int hits = bombsCounts[this.GameUICtrl.HealthBars[i].PlayerId];

				// The count shown is capped at 3, so a player with 5 active bombs gets 3 hits. A
				// player with none has the bar hidden.
				if(hits > 3) {
					hits = 3;
				}

				this.GameUICtrl.HealthBars[i].SetHitsCount(hits);

				if(hits == 0) {
					this.GameUICtrl.HealthBars[i].gameObject.SetActive(false);
				}
			}

			SetBgColor(LevelInfo.BgColor);
			
			_playground = GameObject.Find("Playground").GetComponent<PlayArea>();
			Debug.Assert(_playground, "Game.GameController.Start() - PlayArea not found!!!", false);

			_playersController = GameObject.Find("GameController").GetComponent<PlayersController>();
			Debug.Assert(_playersController, "Game.GameController.Start() - PlayersController not found!!!", false);
			
			// Random.Range with ints excludes the upper bound, so the index is in 0 to
			// Players.Count - 1 unless ForcedVoteWinner overrides it.
			int randIndex = Random.Range(0, _playersController.Players.Count);

			if(ForcedVoteWinner != -1) {
				randIndex = ForcedVoteWinner;
			}
			
			_playersController.StartWithPlayer(randIndex);
			
			MessengerGlobal<PlayersController.Player, PlayersController.Player>.AddListener("COMMON_PLAYER_CHANGED_END", PlayerChangedEnd);
			MessengerGlobal<PlayersController.Player, PlayersController.Player>.AddListener("COMMON_PLAYER_CHANGED_START", PlayerChangedStart);
			MessengerGlobal<bool, bool>.AddListener("COMMON_MOVE_PROCESSED", MoveProcessed);
			
			MessengerGlobal<int>.AddListener("INGAME_HEALTH_BAR_EMPTY", HealthBarEmpty);
			MessengerGlobal<bool>.AddListener("INGAME_PAUSE", Pause);
			MessengerGlobal<bool>.AddListener("INGAME_UNPAUSE", Unpause);
			
			MessengerGlobal<HexArrows>.AddListener("HEX_ARROW_MOVE_UP", HexArrowUp);
			MessengerGlobal<HexArrows>.AddListener("HEX_ARROW_MOVE_DOWN", HexArrowDown);
			MessengerGlobal<HexDetonator>.AddListener("HEX_DETONATOR_FIRE_START", HexDetonatorFireStart);
			MessengerGlobal<HexDetonator>.AddListener("HEX_DETONATOR_FIRE_END", HexDetonatorFireEnd);
			
			MessengerGlobal<Twister>.AddListener("TWISTER_START_TWISTING", AddTwistingTwister);
			MessengerGlobal<Twister>.AddListener("TWISTER_END_TWISTING", RemoveTwistingTwister);
		}

		protected override void CorountinedActionAssigned(string corountinedAction) {
			
		}

		protected override void CorountinedActionDeassigned() {
			
		}

		/// <summary>
		/// Plays the opening sequence frame by frame. Each stage waits for the previous one
		/// (camera, bridges, castle exit, vote visual, shuffles) before characters are activated,
		/// IsReady is set, the timer starts and the state becomes GAME_IN_PROGRESS.
		/// </summary>
		protected override IEnumerator StartCoroutine() {
			// Level granim. info
			GameObject levelInfoAnmObj = (GameObject)Instantiate(Resources.Load("Prefabs/Playground/LevelInfo/LevelInfo_" + Get().LevelInfo.LevelId));
			Playground.LevelInfo infoScript = levelInfoAnmObj.GetComponent<Playground.LevelInfo>();
			infoScript.SetCameraForDestroy(GameObject.Find("CameraController/pivot/LevelInfoCamera"));
			infoScript.SetPivot(GameObject.Find("CameraController/pivot/LevelInfoPivot").transform);
			// Level granim. info - end

			MusicCtrl.Instance.SetVolume(_musicVolume, false, 0.5f);
			GameCtrl.Push(new HideUIClouds(0));

			// Waiting one frame lets the level info object and the cloud hide start before
			// characters are replaced.
			yield return new WaitForEndOfFrame();
			
			List<Character> characters = Get().CharactersList();  // seznam vsech charakteru
			List<Character> charactersCopy = new List<Character>();
			
			// Each character is replaced by the one selected for its player and parked far outside
			// the board, one character per frame.
			while(characters.Count > 0) {  // re-aktualizace charakteru
				string characterName = AppStoreKit.Instance.GetActualCharacter(characters[0].PlayerId);
				Character ch = characters[0];

				ch.ReplaceByCharacter(ch.PlayerId, characterName, false);

				ch.transform.position = new Vector3(10000, 10000, 10000);  // "spatna" pozice, mimo hraci plochu
				characters.RemoveAt(0);
				yield return null;
			}

			characters = Get().CharactersList();
			int sortingIndex = 0;

			charactersCopy.Clear();

			// Orders characters by the "_N" index in their names. With names A_0, B_1 and C_0,
			// index 0 picks A_0 and then C_0, after which no match raises the index to 1, which
			// picks B_1.
			while(characters.Count > 0) {  // data ve spravnem poradi (poradi urceno jmenem prefabu) - projit charaktery a vybrat ten se spravnym indexem
				Character c = null;

				for(int i = 0; i < characters.Count; i++) {
					if(characters[i].name.IndexOf("_" + sortingIndex) != -1) {  // nalezen charakter s pozadovanym indexem
						charactersCopy.Add(characters[i]);
						c = characters[i];

						break;
					}
				}

				if(c != null) {
					characters.Remove(c);
				}
				else {
					sortingIndex++;
				}
			}

			// After the sort loop, characters is empty, so this refills it in sorted order for the
			// rest of the sequence.
			for(int i = 0; i < charactersCopy.Count; i++) {
				characters.Add(charactersCopy[i]);
			}

			// pocatecni zpozdeni
			if(_startingDelay > 0.0f) {
				yield return new WaitForSeconds(_startingDelay);
			}
			
			GameCtrl.Push(new MoveCam("StartToIdle", true, false));
			while(CamCtrl.InProgress) {
				yield return null;
			}

			// Each character gets the controller reference only after the camera has reached its
			// idle position.
			for(int i = 0; i < characters.Count; i++) { // nastaveni game controlleru u kazdeho charakteru
				characters[i].SetGameController(this);
			}

			MessengerGlobal<int>.Broadcast("OPEN_CASTLE_BRIDGE", -1);

			bool inProgress = true;

			while(inProgress) {
				inProgress = false;
				
				for(int i = 0; i < _castleBridges.Count; i++) {
					if(_castleBridges[i].InProgress)  inProgress = true;
				}

				yield return null;
			}

			// The vote visual starts one second later on a forked coroutine while the castle
			// release continues here.
			StartForkCoroutine( ShowStarterCoroutine(1.0f) );
			
			// charactersForRelease kopie postaviček, které se budou vypouštět z hradu. Nesmí se měnit původní list characters
			List<Character> charactersForRelease = new List<Character>();

			for(int i = 0; i < characters.Count; i++) { // clonovani listu charakteru
				charactersForRelease.Add(characters[i]);
			}

			inProgress = true;
			
			// Each pass walks the list once with the index starting at 0, so it releases at most
			// one character per index in ascending order. For A_0, B_0, A_1, B_1, the first pass
			// releases A_0 and A_1 and the next releases B_0 and B_1. Passes are 0.5 s apart, and
			// the loop ends after a pass that releases nobody.
			while(inProgress) {
				inProgress = false;
				int index = 0;
				
				for(int i = 0; i < charactersForRelease.Count; i++) {
					if(charactersForRelease[i] != null && charactersForRelease[i].gameObject.name.IndexOf("_" + index) != -1) {
						charactersForRelease[i].RunOutFromCastle();
						charactersForRelease[i] = null;
						inProgress = true;
						index++;
					}
				}
				
				yield return new WaitForSeconds(0.5f);
			}
			
			inProgress = true;
			
			while(inProgress) {  // cekani na konec vystupovani charakteru z hradu
				inProgress = false;

				for(int i = 0; i < characters.Count; i++) {
					if(characters[i].RunningFromCastle) {
						inProgress = true;

						break;
					}
				}

				yield return null;
			}

			yield return new WaitForSeconds(0.5f);

			bool charactersHighlightEnabled = false;
			List<Character> sortedCharacters = new List<Character>();
			
			// Moves every character of the current player to the front and keeps the others in
			// their sorted order.
			while(characters.Count > 0) {  // seradit charaktery - charaktery aktualniho hrace budou prvni ve sortedCharacters.
				Character activeCharacter = characters.Find(x => x.PlayerId == _playersController.GetActualPlayer.Id);
				
				if(activeCharacter) {
					sortedCharacters.Add(activeCharacter);
					characters.Remove(activeCharacter);
				}
				else {
					sortedCharacters.Add(characters[0]);
					characters.RemoveAt(0);
				}
			}

			// The energy bar and the vote reactions fire once, on the first frame where the vote
			// visual is ending and its starter particles are finished.
			while(_gameUICtrl.VotePlayerCtrl.InProgress) {
				if(!charactersHighlightEnabled && _gameUICtrl.VotePlayerCtrl.IsInEndingAnimation() && _gameUICtrl.VotePlayerCtrl.StarterParticlesFinished()) {
					MessengerGlobal<PlayersController.Player>.Broadcast("SHOW_ENERGY_BAR", _playersController.GetActualPlayer);

					for(int i = 0; i < sortedCharacters.Count; i++) {
						sortedCharacters[i].StartingVoteReaction(sortedCharacters[i].PlayerId == _playersController.GetActualPlayer.Id);
					}

					charactersHighlightEnabled = true;
				}

				yield return null;
			}
			
			yield return new WaitForSeconds(0.5f);

			MessengerGlobal<PlayersController.Player>.Broadcast("UI_START_ENERGY_BAR", _playersController.GetActualPlayer);

			yield return new WaitForSeconds(0.1f);

			// nahodny prohoz postaviček
			if(Config.Instance.CharactersShuffleOnStart) {
				if(_shuffleCharactersDelay > 0.0f) {
					yield return new WaitForSeconds(_shuffleCharactersDelay);
				}

				var shuffle = new ShuffleCharactersOnStart(-1, sortedCharacters);
				GameCtrl.Push(shuffle);

				// The shuffle action is polled until its progress reaches END before the game
				// continues.
				while(shuffle.Progress != GCAction.ProgressState.END) {
					yield return null;
				}

				yield return new WaitForSeconds(0.1f);
			}
			
			var shufflePortals = new ShufflePortals();
			GameCtrl.Push(shufflePortals);

			// Waits until no action coroutine is running, which covers the portal shuffle just
			// pushed.
			while(RunningCoroutine != string.Empty) {
				yield return null;
			}

			// nahodne zamichni sipkami
			if(Config.Instance.ArrowsShuffleOnStart) {
				yield return StartChildCoroutine(Playground.RotateAllArrowsCoroutine(true, true, true));
			}


			// Characters are activated only after all shuffles, so no input reaches them during
			// the opening.
			for(int i = 0; i < sortedCharacters.Count; i++) {
				sortedCharacters[i].Activate();
			}

			IsReady = true;
			
			MessengerGlobal<int>.Broadcast("COMMON_GAME_CONTROLLER_STARTED", 2);
			
			_timer.StartCounting();
			
			UpdateTimeText();
			
			AIStartTest();

			SetState((int)ControllerState.GAME_IN_PROGRESS);

			// Unused assets are released after the level info, prefabs and character replacements
			// have been loaded.
			Resources.UnloadUnusedAssets();
		}

		protected override void OnActionCoroutineStart(string name) {
		}

		protected override void OnActionCoroutineEnd() {
		}

		protected override void ExecutedAction(GCAction action) {
		}

		private void Update() {
			UpdateTimeText();
			
			if(! TimerIgnored && State != (int)ControllerState.GAME_FINISHED) {
				// A RoundTime of zero or less turns the timeout off. Once time runs out while the
				// timer is running, an action coroutine in progress only gets its targeting
				// cancelled and its target marks cleared. Otherwise the selected tiles are lowered and
				// a move is pushed.
				if(Config.Instance.RoundTime > 0 && Config.Instance.RoundTime - _timer.ActualTime < 0) {
					if(_timer.TimerState == Timer.State.RUNNING) {
						if(RunningCoroutine != string.Empty) {
							var action = ActualAction as Actions.Targeted.TargetedAction;

							if(action != null) {
								action.CancelTargeting();

								for(int i = 0; i < action.AvailableTargets.Count; i++) {
									action.AvailableTargets[i].SetIsTargeted(false, string.Empty);
								}
							}
						}
						else {
							// When TakeOnlyOneMoveAfterTimeOut is set, the timer keeps running and
							// TimeIsUp keeps its default. Otherwise the timer stops and the move
							// is marked as a timeout.
							PlayersCtrlProcessMove action = new PlayersCtrlProcessMove();
							
							if(Config.Instance.TakeOnlyOneMoveAfterTimeOut) {
							}
							else {
								_timer.StopCounting();

								action.TimeIsUp = true;
							}

							_playground.DeselectAllHexagons();
							GameCtrl.Push(action);
						}
					}
				}
			}
		}

		private void SetBgColor(Color color) {
			_camera.backgroundColor = color;
		}
		private void HexArrowUp(HexArrows hexagon) {
			SomeArrowIsUp = true;
		}

		private void HexArrowDown(HexArrows hexagon) {
			SomeArrowIsUp = false;
		}

		private void HexDetonatorFireStart(HexDetonator detonator) {
			CatapultSequenceInProgress = true;
		}

		private void HexDetonatorFireEnd(HexDetonator detonator) {
			CatapultSequenceInProgress = false;
		}

		/// <summary>
		/// Every twister start pauses the timer; the timer resumes only when the last twister
		/// reports its end.
		/// </summary>
		private void AddTwistingTwister(Twister twister) {
			if(_twistingTwisters == null) {
				_twistingTwisters = new List<Twister>();
			}

			_twistingTwisters.Add(twister);

			PauseTimer();
		}

		private void RemoveTwistingTwister(Twister twister) {
			_twistingTwisters.Remove(twister);

			if(_twistingTwisters.Count == 0) {
				UnpauseTimer();
			}
		}

		/// <summary>
		/// Broadcasts the remaining whole seconds only when they change. RoundTime 30 and
		/// ActualTime 12.7 give 17, and nothing is sent again until 16. Negative values are never
		/// sent.
		/// </summary>
		private void UpdateTimeText() {
			if(State == (int)ControllerState.GAME_FINISHED) return;

			int time = (int)(Config.Instance.RoundTime - _timer.ActualTime);

			if(time < 0 || _previousTime == time)  return;

			int counterAddRange = 10;

			MessengerGlobal<float, float, float>.Broadcast("UI_TIMER_TICK", time, Config.Instance.RoundTime, counterAddRange);

			_previousTime = time;
		}
		
		/// <summary>
		/// Removes exactly the listeners added in InternalInit, so handlers do not outlive this
		/// object.
		/// </summary>
		private void OnDestroy() {
			MessengerGlobal<PlayersController.Player, PlayersController.Player>.RemoveListener("COMMON_PLAYER_CHANGED_START", PlayerChangedStart);
			MessengerGlobal<PlayersController.Player, PlayersController.Player>.RemoveListener("COMMON_PLAYER_CHANGED_END", PlayerChangedEnd);
			MessengerGlobal<bool, bool>.RemoveListener("COMMON_MOVE_PROCESSED", MoveProcessed);
			
			MessengerGlobal<int>.RemoveListener("INGAME_HEALTH_BAR_EMPTY", HealthBarEmpty);
			MessengerGlobal<bool>.RemoveListener("INGAME_PAUSE", Pause);
			MessengerGlobal<bool>.RemoveListener("INGAME_UNPAUSE", Unpause);
			
			MessengerGlobal<HexArrows>.RemoveListener("HEX_ARROW_MOVE_UP", HexArrowUp);
			MessengerGlobal<HexArrows>.RemoveListener("HEX_ARROW_MOVE_DOWN", HexArrowDown);
			MessengerGlobal<HexDetonator>.RemoveListener("HEX_DETONATOR_FIRE_START", HexDetonatorFireStart);
			MessengerGlobal<HexDetonator>.RemoveListener("HEX_DETONATOR_FIRE_END", HexDetonatorFireEnd);

			MessengerGlobal<Twister>.RemoveListener("TWISTER_START_TWISTING", AddTwistingTwister);
			MessengerGlobal<Twister>.RemoveListener("TWISTER_END_TWISTING", RemoveTwistingTwister);
		}

		private void PlayerChangedStart(PlayersController.Player previousPlayer, PlayersController.Player newPlayer) {
			_timer.StopCounting();
		}

		/// <summary>
		/// The new turn starts with a reset, running timer. If every character of the new player is
		/// frozen, the turn is skipped after 2 seconds; otherwise an AI player is started.
		/// </summary>
		private void PlayerChangedEnd(PlayersController.Player previousPlayer, PlayersController.Player newPlayer) {
			_timer.ResetCounting();
			UnpauseTimer();

			if(AllActualCharactersFreezed(newPlayer.Id)) {  // pokud jsou vsechny postavicky aktualniho hrace freezed => preskocit tah
				StartForkCoroutine(DelayedSkipTurnCoroutine(2.0f));
			}
			else AIStartTest();

			_nextPlayerActionInProgress = false;
		}
		/// <summary>
		/// Also returns true when the player has no registered characters at all.
		/// </summary>
		private bool AllActualCharactersFreezed(int playerId) {
			List<Character> characters = Get().CharactersList();

			for(int i = 0; i < characters.Count; i++) {
				if(characters[i].PlayerId == playerId && ! characters[i].IsFreezed) return false;
			}

			return true;
		}

		private IEnumerator MusicVolumeCoroutine() {
			yield break;
		}

		/// <summary>
		/// Skips the turn by pushing a move flagged as a timeout, the same way Update does when
		/// time is up.
		/// </summary>
		private IEnumerator DelayedSkipTurnCoroutine(float delay) {
			if(delay > 0) {
				yield return new WaitForSeconds(delay);
			}

			GameCtrl.Push(new PlayersCtrlProcessMove() { TimeIsUp = true });
		}

		/// <summary>
		/// Only AI players get a forked coroutine; human turns wait for input.
		/// </summary>
		private void AIStartTest() {
			PlayersController.Player player = ActualPlayer();

			if(player.IsAI) {
				StartForkCoroutine(AICoroutine(player));
			}
		}

		IEnumerator ShowStarterCoroutine(float timeDelay) {
			if(timeDelay > 0.0f) {
				yield return new WaitForSeconds(timeDelay);
			}

			_gameUICtrl.VotePlayerCtrl.StartPlayerVoteVisual(_playersController.Players.Count, _playersController.GetActualPlayer.Id);
		}

		/// <summary>
		/// Waits until no action coroutine is running, then pauses one second before the AIPlayer
		/// on this object takes the move. It polls until that move is finished.
		/// </summary>
		private IEnumerator AICoroutine(PlayersController.Player player) {
			while(RunningCoroutine != string.Empty) {
				yield return null;
			}

			yield return new WaitForSeconds(1.0f);

			AIPlayer aiPlayer = GetComponent<AIPlayer>();
			aiPlayer.ProcessMove(this, player);

			while(aiPlayer.InProgress) {
				yield return null;
			}
		}

		/// <summary>
		/// A move that keeps the same player resets the timer only if Config asks for it. A move
		/// that changes player marks the next player action as in progress.
		/// </summary>
		private void MoveProcessed(bool playerChanged, bool timeIsUp) {
			if(! playerChanged) {
				if(Config.Instance.ResetTimerAfterEveryMove) {
					_timer.ResetCounting();
				}
			}
			else {
				_nextPlayerActionInProgress = true;
			}
		}

		/// <summary>
		/// Ignored while already paused or while the clouds are animating; the timer stops at once.
		/// </summary>
		private void Pause(bool value) {
			if(Paused || _cloudsCtrl.InProgress) return;

			Paused = true;

			PauseTimer();

			StartForkCoroutine(PauseCoroutine());
		}

		/// <summary>
		/// Paused stays true until the clouds finish; UnpauseCoroutine then clears it and restarts
		/// the timer.
		/// </summary>
		private void Unpause(bool value) {
			if(! Paused || _cloudsCtrl.InProgress) return;

			StartForkCoroutine(UnpauseCoroutine());
		}

		private IEnumerator PauseCoroutine() {
			while(_cloudsCtrl.InProgress) {
				yield return null;
			}
		}

		private IEnumerator UnpauseCoroutine() {
			while(_cloudsCtrl.InProgress) {
				yield return null;
			}

			// The finished message is broadcast before Paused is cleared and the timer is
			// restarted.
			MessengerGlobal<bool>.Broadcast("INGAME_UNPAUSE_FINISHED", true);
			Paused = false;

			UnpauseTimer();
		}

		/// <summary>
		/// The first empty health bar ends the game and stops the timer; later ones are ignored.
		/// </summary>
		private void HealthBarEmpty(int playerId) {
			if(State == (int)ControllerState.GAME_FINISHED) return;

			SetState((int)ControllerState.GAME_FINISHED);

			PauseTimer();
		}
		#endregion
	}
}
