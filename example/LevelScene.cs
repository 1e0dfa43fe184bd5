// A level scene ("…Level_ID_<n>", build index n + 1): a small hexagon island with, per player, a castle with its
// bridge, two characters each with its dock, bombs and a detonator; arrow tiles, a portal pair and a barrier; the
// GameController object, the camera rig and the in-game UI (with the result and customization screens; with
// WorldOptions.Mechanisms also a rotator and a lift). All levels share this island.
using System.Collections.Generic;
using AI;
using Common;
using Playground;
using Playground.AreaGenerators;
using Playground.Hexagons;
using Playground.Mechanisms;
using sfx;
using UI;
using UI.CharacterCustomization;
using UI.Result;
using Units.Characters;
using Units.Collectables;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static class LevelScene
    {
        /// <summary>
        /// Distance along z between neighbouring rows; columns are 1 apart and odd rows shift by
        /// half a column, so a tile sits about 1 from its neighbours in the next row (0.5² + 0.866²
        /// ≈ 1).
        /// </summary>
        public const float RowStep = 0.866f;

        // The island, top row (player 1's side) first, columns -2..2: N normal, S spawn point of the nearer player (next
        // to its docks, which lie beyond the edge row), D detonator of the nearer player, A arrows, P portal, X barrier,
        // 0/1 normal tile holding a bomb of that player.
        private static readonly string[] Rows =
        {
            "SSSSN",
            "NNNDN",
            "0NN00",
            "APXPA",
            "11N1N",
            "NDNNN",
            "SSSSN"
        };

        /// <summary>
        /// Maps a (column, row) cell to a local position under the hexagon container: x is the
        /// column plus 0.5 on odd rows, z is the row times RowStep. C#'s remainder is -1 for
        /// negative odd rows, so the != 0 test shifts rows like -3 as well. For example, (1, -3)
        /// gives (1.5, 0, -2.598) and (0, 2) gives (0, 0, 1.732).
        /// </summary>
        public static Vector3 TilePosition(int column, int row)
        {
            return new Vector3(column + (row % 2 != 0 ? 0.5f : 0f), 0f, row * RowStep);
        }

        /// <summary>
        /// Builds the whole level hierarchy from World.Options. The order of steps matters. Tiles
        /// and castles exist before the detonators are wired to a castle, the camera exists before
        /// the UI and touch handling that take it, and the canvas and game UI exist before Config
        /// and GameController receive them.
        /// </summary>
        public static void Build()
        {
            WorldOptions options = World.Options;
            GameObject configObj = World.Obj("Config", null);
            GameObject controllerObj = World.Obj("GameController", null);
            GameObject playgroundObj = World.Obj("Playground", null);
            GameObject gobjects = World.Obj("GObjects", null);
            GameObject bombs = World.Obj("Bombs", gobjects);
            GameObject characters = World.Obj("Characters", gobjects);
            World.Obj("Sfx", gobjects);
            GameObject powerups = World.Obj("Powerups", gobjects);
            GameObject levelsInfo = World.Obj("LevelsInfo", null);
            Prefabs.MakeLevelsList(levelsInfo);

            // Camera rig: the main camera looks straight down on the island.
            GameObject cameraController = World.Obj("CameraController", null);
            GameObject pivot = World.Obj("pivot", cameraController);
            // The camera sits 15 units above the pivot.
            GameObject cameraObj = World.Obj("Main Camera", pivot, new Vector3(0f, 15f, 0f));
            cameraObj.transform.localRotation = Quaternion.Euler(90f, 180f, 0f);
            cameraObj.tag = "MainCamera";
            Camera camera = World.Add<Camera>(cameraObj);
            World.Obj("LevelInfoCamera", pivot);
            World.Obj("LevelInfoPivot", pivot, new Vector3(0f, 10f, 0f));
            // CameraCtrl receives the Animator that World.Animate puts on the rig with the camera
            // clips.
            CameraCtrl cameraCtrl = World.Add<CameraCtrl>(cameraController, "_animator", World.Animate(cameraController, Animations.Camera));

            // Island: the tiles are already laid out under the container, where the Generator collects them.
            GameObject container = World.Obj("HexagonsContainer", playgroundObj);
            GameObject locators = World.Obj("Locators", playgroundObj);
            GameObject mechanisms = World.Obj("Mechanisms", playgroundObj);
            Dictionary<string, Hexagon> tiles = new Dictionary<string, Hexagon>();
            List<KeyValuePair<int, Vector3>> bombPlaces = new List<KeyValuePair<int, Vector3>>();
            // A layout from the options replaces the default one. Each string must hold at least
            // five characters because columns -2..2 index characters 0..4.
            string[] rows = options.Island ?? Rows;
            for (int i = 0; i < rows.Length; i++)
            {
                // Turns the string index into a row number with the first string highest. With 7
                // strings, i = 0 gives row 3 and i = 6 gives row -3. Rows above 0 belong to player
                // 1, and row 0 and below belong to player 0.
                int row = rows.Length / 2 - i;
                int owner = row > 0 ? 1 : 0;
                for (int column = -2; column <= 2; column++)
                {
                    // The column + 2 offset maps columns -2..2 onto string indices 0..4.
                    char code = rows[i][column + 2];
                    Vector3 position = TilePosition(column, row);
                    Hexagon.HexagonType type = Hexagon.HexagonType.NORMAL;
                    bool spawn = false;
                    int playerId = -1;
                    switch (code)
                    {
                        // A spawn tile stays NORMAL and only carries the spawn flag and its side's
                        // player id.
                        case 'S': spawn = true; playerId = owner; break;
                        case 'D': type = Hexagon.HexagonType.DETONATOR; playerId = owner; break;
                        case 'A': type = Hexagon.HexagonType.ARROWS; break;
                        case 'P': type = Hexagon.HexagonType.PORTAL; break;
                        case 'X': type = Hexagon.HexagonType.BARRIER; break;
                        // The digit minus '0' gives the bomb's player, independent of the row's
                        // owner. In the default layout, player 0's bombs lie on row 1 on player
                        // 1's side and player 1's bombs on row -1. The tile itself stays a normal
                        // tile with player id -1.
                        case '0': case '1': bombPlaces.Add(new KeyValuePair<int, Vector3>(code - '0', position)); break;
                    }
                    GameObject hex = Prefabs.MakeHexagon(type, container, "Hex_" + column + "_" + row, spawn, playerId);
                    hex.transform.localPosition = position;
                    // Each tile also gets a locator at the same position, grouped per row under
                    // Locators. These locators are what NormalGenerator receives below.
                    World.Obj("Locator_" + column + "_" + row, World.Obj("Row_" + row, locators), position);
                    // Keys have the form "column_row", for example "-2_0". The arrow rotation, the
                    // mechanisms and the detonator wiring look tiles up by these keys. Every cell
                    // of every row gets a tile, so keys exist for any layout shape.
                    tiles[column + "_" + row] = hex.GetComponent<Hexagon>();
                }
            }
            // Arrow tiles point along the island: up-right on the left side, down-left on the right side.
            tiles["-2_0"].transform.localRotation = Quaternion.Euler(0f, -60f, 0f);
            tiles["2_0"].transform.localRotation = Quaternion.Euler(0f, 120f, 0f);
            // Runs before the generator is added, while the tiles dictionary still holds only
            // island tiles. The lift tile it makes is not added to the dictionary.
            if (options.Mechanisms)
            {
                Mechanisms(mechanisms, container, tiles);
            }
            World.Add<PlayArea>(playgroundObj);
            // The generator gets the locators, the container holding all tiles made so far, and
            // the normal hexagon prefab.
            World.Add<NormalGenerator>(playgroundObj, "Locators", locators, "HexagonsContainer", container, "PrefabForGenerate", Prefabs.NormalHexagon);

            // Per player: castle with bridge, two characters each with its dock, bombs; the detonator fires at the
            // other castle.
            Castle[] castles = new Castle[2];
            List<CastleBridge> bridges = new List<CastleBridge>();
            // The side is -1 for player 0 and +1 for player 1. Player 0's castle goes to z = -5.2,
            // beyond row -3 (z ≈ -2.6), matching the owner rule above.
            for (int player = 0; player < 2; player++)
            {
                float side = player == 0 ? -1f : 1f;
                castles[player] = Castle(playgroundObj, player, new Vector3(0f, 0f, side * 5.2f), bridges);
                for (int i = 0; i < 2; i++)
                {
                    // Docks go into the tile container but not into the tiles dictionary, so the
                    // detonator loop and the mechanisms never see them.
                    GameObject dock = Prefabs.MakeHexagon(Hexagon.HexagonType.DOCK, container, "Dock_" + player + "_" + i, false, player);
                    // Docks sit on columns -1 and 1 of row ±4, one row past the edge row. Row 4 is
                    // even, so player 1's docks are at x = -1 and 1, z ≈ 3.464.
                    dock.transform.localPosition = TilePosition(i * 2 - 1, (int)(side * 4));
                    dock.transform.localRotation = Quaternion.Euler(0f, player == 0 ? 0f : 180f, 0f);
                    // Both characters of a player share the name "Character_" plus the player
                    // number. Each one starts on its own dock's position and keeps that dock as
                    // its dock hexagon.
                    GameObject character = Prefabs.MakeCharacter("Character_" + player, player, characters);
                    character.transform.position = dock.transform.position;
                    World.Set(character.GetComponent<Character>(), "_dockHexagon", dock.GetComponent<Hexagon>());
                }
            }
            // Counts bombs placed per player, indexed by the digit 0 or 1.
            int[] placed = new int[2];
            foreach (KeyValuePair<int, Vector3> place in bombPlaces)
            {
                // Places are taken in scan order (top string first, left to right) until
                // BombsPerPlayer is reached. In the default layout, player 0's places are columns
                // -2, 1 and 2 of row 1. With BombsPerPlayer = 2, the bombs land on -2_1 and 1_1. A
                // larger count than places still places only three.
                if (placed[place.Key] < options.BombsPerPlayer)
                {
                    placed[place.Key]++;
                    Prefabs.MakeBomb(place.Key, bombs).transform.position = place.Value;
                }
            }
            // Only island tiles are scanned, and only those that are HexDetonator components are
            // wired.
            foreach (Hexagon hexagon in tiles.Values)
            {
                HexDetonator detonator = hexagon as HexDetonator;
                if (detonator != null)
                {
                    // A detonator aims at the opposite player's castle and uses its owner's id as
                    // the camera sequence. In the default layout, the D on row 2 belongs to player
                    // 1 and fires at castles[0].
                    int owner = detonator.Definition.PlayerId;
                    World.Set(detonator, "_castle", castles[1 - owner]);
                    World.Set(detonator, "_cameraSequenceId", owner);
                }
            }

            // In-game UI.
            GameObject ui = World.Obj("UI", null);
            GameObject canvasObj = World.UiObj("Canvas", ui);
            Canvas canvas = World.Add<Canvas>(canvasObj);
            // Clouds and the game UI are built here because both Config (the canvas) and
            // GameController (the UI controllers) take them below.
            CloudsUICtrl clouds = Clouds(canvasObj);
            GameUICtrl gameUi = GameUi(canvasObj, camera);

            // Rules of this level, as the inspector of Config would hold them.
            World.Add<Config>(configObj, "_UICanvas", canvas, "_roundTime", options.RoundTime, "_powerupsGeneratorEnabled", options.Powerups.Length > 0,
                "_skipButtonDisabled", !options.SkipButton, "_charactersShuffleOnStart", options.ShuffleCharactersOnStart);

            List<PlayersController.Player> players = new List<PlayersController.Player>();
            for (int player = 0; player < 2; player++)
            {
                // A player is AI only when AiPlayers is non-null, long enough and true at that
                // index. For example, { true } makes player 0 AI and leaves player 1 human.
                bool ai = options.AiPlayers != null && player < options.AiPlayers.Length && options.AiPlayers[player];
                // World.New fills the player's private fields by name. Each player gets three
                // moves and the colour at its index in Prefabs.PlayerColors.
                players.Add((PlayersController.Player)World.New(typeof(PlayersController.Player), "_name", "Player " + player, "_id", player,
                    "_maxMovesCount", 3, "_isAI", ai, "_color", Prefabs.PlayerColors[player]));
            }
            World.Add<PlayersController>(controllerObj).Players = players;
            World.Add<AIPlayer>(controllerObj);
            List<Powerup.Data> powerupsData = new List<Powerup.Data>();
            foreach (string name in options.Powerups)
            {
                // Each listed powerup name gets at most one copy on the playground and a
                // generation cooldown between 2 and 4.
                powerupsData.Add((Powerup.Data)World.New(typeof(Powerup.Data), "Name", name, "MaxCountOnPlayground", 1, "GenerateCooldownMin", 2, "GenerateCooldownMax", 4));
            }
            World.Add<PowerupsManager>(controllerObj, "_container", powerups, "_powerupsData", powerupsData);
            Timer timer = World.Add<Timer>(controllerObj);
            Touches.HandledObjectsManager handled = World.Add<Touches.HandledObjectsManager>(controllerObj, "_camera", camera);
            World.Add<Touches.Touches>(controllerObj, "_handledObjectsManager", handled);
            // The mechanisms container is found again by its name under the playground, so it is
            // the Mechanisms object made above. The bridges list is the one Castle filled for both
            // players.
            World.Add<GameController>(controllerObj, "_forcedVoteWinner", options.ForcedVoteWinner, "_gameUICtrl", gameUi, "_UI", ui, "_timer", timer,
                "_cameraCtrl", cameraCtrl, "_cloudsCtrl", clouds, "_startingDelay", 0.5f, "_mechanismsContainer", playgroundObj.transform.Find("Mechanisms").gameObject,
                "_castleBridges", bridges, "_camera", camera);
        }

        // A rotator turning a ring of six tiles (player 1's detonator among them) around their centre tile, and a lift tile
        // beyond the right edge that ferries between player 1's side and player 0's side, one leg per player change.
        private static void Mechanisms(GameObject mechanisms, GameObject container, Dictionary<string, Hexagon> tiles)
        {
            // Lists the six neighbours of tile 0_2 in order around it, starting from the tile to
            // its right. Row 2 is even and rows 1 and 3 are odd (shifted +0.5), so 1_2, 0_3, -1_3,
            // -1_2, -1_1 and 0_1 sit at x = 1, 0.5, -0.5, -1, -0.5, 0.5. The rotator starts on a
            // player move.
            List<Hexagon> ring = new List<Hexagon>();
            foreach (string place in new[] { "1_2", "0_3", "-1_3", "-1_2", "-1_1", "0_1" })
            {
                ring.Add(tiles[place]);
            }
            World.Add<RotatorMechanism>(World.Obj("Rotator", mechanisms), "_pivot", tiles["0_2"], "_targets", ring,
                "_startingEventType", Mechanism.StartingEventType.PLAYER_MOVE);

            GameObject lift = World.Obj("Lift", mechanisms);
            // The lift tile sits at TilePosition(3, 2) = (3, 0, 1.732), one column past the right
            // edge, and it belongs to no player.
            GameObject tile = Prefabs.MakeHexagon(Hexagon.HexagonType.NORMAL, container, "Hex_Lift", false, -1);
            tile.transform.localPosition = TilePosition(3, 2);
            // The single target stands at (3, 0, -1.732) under an inactive Targets object. The
            // lift's pivot, a MoveToContainer, starts at the lift tile's position.
            GameObject target = Prefabs.MakeHexagon(Hexagon.HexagonType.NORMAL, World.Inactive(World.Obj("Targets", lift)), "Target_0", false, -1);
            target.transform.localPosition = TilePosition(3, -2);
            World.Add<LiftMechanism>(lift, "_pivot", World.Add<MoveToContainer>(World.Obj("Pivot", lift, TilePosition(3, 2))), "_liftHexagon", tile.GetComponent<Hexagon>(),
                "_targets", World.ListOf(target.GetComponent<Hexagon>()), "_hexagonsContainer", container, "_startingEventType", Mechanism.StartingEventType.PLAYER_CHANGE);
        }

        /// <summary>
        /// Builds one castle at the given position and adds its bridge to the shared list. The
        /// castle is returned so Build can hand it to the opposing player's detonator.
        /// </summary>
        private static Castle Castle(GameObject playground, int player, Vector3 position, List<CastleBridge> bridges)
        {
            GameObject go = World.Obj("Castle_" + player, playground, position);
            // Player 1's castle is turned 180° so that, like player 0's, its local +z faces the
            // island. Its start locator at local z 0.6 and its bridge at 0.5 therefore lie on the
            // island side.
            go.transform.localRotation = Quaternion.Euler(0f, player == 0 ? 0f : 180f, 0f);
            World.Animate(go, Animations.Castle);
            for (int i = 0; i < 3; i++)
            {
                // The three shot positions rise from 1.5 in steps of 0.5, giving heights 1.5, 2.0
                // and 2.5.
                World.Obj("shot_position_" + i, go, new Vector3(0f, 1.5f + i * 0.5f, 0f));
            }
            for (int i = 1; i <= 3; i++)
            {
                // The grey segment Shot_i stands at the height of shot_position_(3 - i). For
                // example, Shot_1 is at 2.5, where shot_position_2 is.
                World.Mesh(World.Obj("Shot_" + i, go, new Vector3(0f, 1.5f + (3 - i) * 0.5f, 0f)), World.Mat("CastleSegment", Color.gray));
            }
            Castle castle = World.Add<Castle>(go, "_characterStartLocator", World.Obj("CharacterStartLocator", go, new Vector3(0f, 0f, 0.6f)), "_playerId", player);
            GameObject bridge = World.Obj("Bridge", go, new Vector3(0f, 0f, 0.5f));
            bridges.Add(World.Add<CastleBridge>(bridge, "_animator", World.Animate(bridge, Animations.Bridge), "_playerId", player,
                "_islandType", PlayArea.IslandType.GREEN));
            return castle;
        }

        private static CloudsUICtrl Clouds(GameObject canvas)
        {
            GameObject go = World.UiObj("Clouds", canvas);
            return World.Add<CloudsUICtrl>(go, "_animator", World.Animate(go, Animations.Clouds));
        }

        /// <summary>
        /// Creates a named UI child under the parent and returns the Animator that World.Animate
        /// puts on it with the panel clips.
        /// </summary>
        private static Animator PanelAnimator(string name, GameObject parent)
        {
            return World.Animate(World.UiObj(name, parent), Animations.Panel);
        }

        /// <summary>
        /// Builds the in-game HUD and its panels under one GameUI object and returns its
        /// GameUICtrl. Vote, result and customization screens are created before the controller so
        /// it can receive them. Buttons that call the controller itself are wired only after it
        /// exists.
        /// </summary>
        private static GameUICtrl GameUi(GameObject canvas, Camera camera)
        {
            GameObject go = World.UiObj("GameUI", canvas);
            List<HealthBar> healthBars = new List<HealthBar>();
            for (int player = 0; player < 2; player++)
            {
                GameObject bar = World.UiObj("HealthBar_" + player, go);
                GameObject segments = World.UiObj("Segments", bar);
                // Each health bar gets three image segments.
                for (int i = 0; i < 3; i++)
                {
                    World.Add<Image>(World.UiObj("Segment_" + i, segments));
                }
                // Player 0's bar fills from left to right and player 1's from right to left.
                healthBars.Add(World.Add<HealthBar>(bar, "_playerId", player, "_segmentsContainer", segments,
                    "_mode", player == 0 ? HealthBar.Mode.FROM_LEFT_TO_RIGHT : HealthBar.Mode.FROM_RIGHT_TO_LEFT));
            }

            GameObject next = World.UiObj("NextPlayerUI", go);
            // The background starts inactive.
            GameObject nextBg = World.Inactive(World.UiObj("Bg", next));
            World.Animate(next, Animations.NextPlayer);
            World.Add<KeyedActive>(next);
            NextPlayerUI nextPlayer = World.Add<NextPlayerUI>(next, "_bg", nextBg);

            GameObject energy = World.UiObj("EnergyPanelNew", go);
            ((RectTransform)energy.transform).anchoredPosition = new Vector2(0f, -300f);
            Image fill = World.Add<Image>(World.UiObj("EnergyFill", energy));
            Image timeFill = World.Add<Image>(World.UiObj("TimeFill", energy));
            EnergyPanelNew energyPanel = World.Add<EnergyPanelNew>(energy, "_energyFill", fill, "_timeFill", timeFill,
                "_scrollEdgeParticlesIncrement", World.Particles("EdgeIncrement", energy), "_scrollEdgeParticlesDecrement", World.Particles("EdgeDecrement", energy),
                "_timeText", World.Add<Text>(World.UiObj("TimeText", energy)), "_timeTickParticles", World.ListOf(World.Particles("TimeTick", energy)),
                "_imagesForColorize", World.ListOf(fill), "_energyLerpSpeed", 5f);
            // Reads the panel's colour scheme object and sets its fill and time colours for both
            // players to the player colours.
            object colors = World.Get<object>(energyPanel, "_colorScheme");
            for (int player = 0; player < 2; player++)
            {
                World.Set(colors, "_fillColorPlayer" + player, Prefabs.PlayerColors[player]);
                World.Set(colors, "_timeColorPlayer" + player, Prefabs.PlayerColors[player]);
            }

            GameObject pause = World.UiObj("GamePause", go);
            GameObject pauseButton = World.UiObj("PauseButton", pause);
            GameObject corePanel = World.Inactive(World.UiObj("CorePanel", pause));
            GameObject glow = World.UiObj("Glow", corePanel);
            World.Add<Image>(glow);
            GamePause gamePause = World.Add<GamePause>(pause, "_animator", PanelAnimator("PanelAnimator", pause), "_pauseBtn", pauseButton,
                "_corePanel", corePanel, "_glow", glow, "_buttonSprites", World.ListOf(new Sprite("Pause_0"), new Sprite("Pause_1")),
                "_glowColors", World.ListOf(Prefabs.PlayerColors[0], Prefabs.PlayerColors[1]));
            // The pause button and the Resume button both call ProcessPauseButton.
            World.Add<Button>(pauseButton).onClick.AddListener(gamePause.ProcessPauseButton);
            foreach (string name in new[] { "ResumeButton", "RestartButton", "MainMenuButton", "CustomizationButton" })
            {
                GameObject button = World.UiObj(name, corePanel);
                World.Add<Image>(button);
                Button b = World.Add<Button>(button);
                // Each button is appended to the list GamePause already holds in _buttons.
                World.Get<List<Button>>(gamePause, "_buttons").Add(b);
                if (name != "CustomizationButton")
                {
                    // The cast gives the nested conditional a delegate type. Method groups have no
                    // type of their own in C#, so one branch must name UnityAction before the
                    // others can convert to it. CustomizationButton is skipped here and wired once
                    // GameUICtrl exists.
                    b.onClick.AddListener(name == "ResumeButton" ? gamePause.ProcessPauseButton
                        : name == "RestartButton" ? (UnityEngine.Events.UnityAction)gamePause.RestartLevel : gamePause.GoToMainMenu);
                }
            }
            GameObject music = World.UiObj("Music", corePanel);
            Button musicOff = World.Add<Button>(World.UiObj("MusicOffButton", music));
            Button musicOn = World.Add<Button>(World.UiObj("MusicOnButton", music));
            MusicButtonCtrl musicButtons = World.Add<MusicButtonCtrl>(music, "_offBtn", musicOff, "_onBtn", musicOn);
            musicOff.onClick.AddListener(musicButtons.DisableMusic);
            musicOn.onClick.AddListener(musicButtons.EnableMusic);

            GameObject skip = World.UiObj("SkipButton", go);
            World.Add<Button>(skip).onClick.AddListener(World.Add<SkipMove>(skip).Skip);

            VotePlayerUICtrl vote = Vote(go, camera);
            // The result background starts inactive and is shared by the result screen, the
            // customization screen and GameUICtrl.
            GameObject resultBg = World.Inactive(World.UiObj("ResultBg", go));
            GameObject result = Result(go, resultBg);
            Customization customization = Customization(go, camera, result, resultBg);
            GameUICtrl gameUiCtrl = World.Add<GameUICtrl>(go, "_nextPlayerUI", nextPlayer, "_votePlayerUICtrl", vote, "_resultCoreObject", result,
                "_resultBgObject", resultBg, "_energyPanel", energy, "_healthBars", healthBars, "_skipButton", skip.GetComponent<Button>(),
                "_characterCustomization", customization);
            // The customization opens from the pause panel and from the result screen's collection button.
            corePanel.transform.Find("CustomizationButton").GetComponent<Button>().onClick.AddListener(gameUiCtrl.ShowCharacterCustomizationUI);
            World.Add<Button>(result.transform.Find("CollectionButton").gameObject).onClick.AddListener(gameUiCtrl.ShowCharacterCustomizationUI);
            World.Add<Button>(customization.transform.Find("CloseButton").gameObject).onClick.AddListener(gameUiCtrl.HideCharacterCustomizationUI);
            return gameUiCtrl;
        }

        // The customization screen: a view per player and the item picker (each item with its model, its buy, buy for
        // coins and use buttons); the first character and weapon are free, the other character sells for money or coins.
        private static Customization Customization(GameObject parent, Camera camera, GameObject result, GameObject resultBg)
        {
            // The customization screen gets its own message panel with handler id 1.
            GameObject go = World.UiObj("Customization", parent);
            GameObject coins = World.UiObj("CoinsCounter", go);
            CoinsCounter counter = World.Add<CoinsCounter>(coins, "_text", World.Add<Text>(coins));
            World.UiObj("CloseButton", go);
            MenuScenes.MessagePanel(go, 1);
            GameObject picker = World.UiObj("Content", World.UiObj("ItemsPicker", go));
            for (int i = 0; i < Prefabs.CharacterNames.Length; i++)
            {
                string name = Prefabs.CharacterNames[i];
                // The first character is free with coins price -1. Every other character sells as
                // product "Character_" plus its name, or for 8 coins.
                Item(picker, name, i == 0 ? "FREE" : "Character_" + name, i == 0 ? -1 : 8, InAppProduct.ProductType.CHARACTER, counter, camera);
            }
            foreach (string name in Prefabs.WeaponNames)
            {
                // Every weapon is free with coins price -1.
                Item(picker, name, "FREE", -1, InAppProduct.ProductType.WEAPON, counter, camera);
            }
            for (int player = 0; player < 2; player++)
            {
                GameObject view = World.UiObj("CharacterView_" + player, go);
                GameObject locator = World.Obj("ModelLocator", view);
                GameObject figure = Prefabs.MakeModel("Figure", World.Obj("3DContainer", locator));
                World.Obj("shadow", locator);
                // Each player view animates its figure with the panel clips. Only player 0's view
                // is selected on start. Both views share the one item picker.
                CharacterView characterView = World.Add<CharacterView>(view, "_playerId", player, "_animator", World.Animate(figure, Animations.Panel),
                    "_selectOnStart", player == 0, "_ItemsPickerContent", picker, "_starsParticles", World.Particles("Stars", view));
                World.Add<Button>(view).onClick.AddListener(characterView.SendSelectMessage);
            }
            return World.Add<Customization>(go, "_coinsCounter", counter, "_resultCanvas", result, "_resultBg", resultBg,
                "_animator", World.Animate(go, Animations.Customization));
        }

        /// <summary>
        /// Builds one picker entry holding a character model or a weapon model, according to the
        /// product type. Its three buttons call purchase with money, unlock with coins, and use.
        /// </summary>
        private static void Item(GameObject picker, string model, string product, int coinsPrice, InAppProduct.ProductType type, CoinsCounter counter, Camera camera)
        {
            GameObject go = World.UiObj("Item_" + model, picker);
            GameObject holder = World.Obj("Holder", World.Obj("ModelLocator", go));
            if (type == InAppProduct.ProductType.CHARACTER)
            {
                Prefabs.MakeModel(model, holder);
            }
            else
            {
                Prefabs.MakeWeapon(model, holder);
            }
            GameObject buy = World.UiObj("BuyButton", go);
            GameObject buyForCoins = World.UiObj("BuyForCoinsButton", go);
            GameObject use = World.UiObj("UseButton", go);
            // The model holder is scaled against the camera by HalfScreenScale. The connecting
            // indicator starts inactive.
            InAppProduct item = World.Add<InAppProduct>(go, "_productName", product, "_coinsPrice", coinsPrice, "_buyBtn", buy, "_buyForCoinsBtn", buyForCoins,
                "_useButton", use, "_coinsCounter", counter, "_productType", type, "_connectingObj", World.Inactive(World.UiObj("Connecting", go)),
                "_moneyPriceText", World.Add<Text>(World.UiObj("Price", buy)), "_coinsPriceText", World.Add<Text>(World.UiObj("CoinsPrice", buyForCoins)),
                "_modelHalfScreenScale", World.Add<HalfScreenScale>(holder, "_cam", camera), "_particleSystem", World.Particles("Particles", go));
            World.Add<Button>(buy).onClick.AddListener(item.PurchaseProduct);
            World.Add<Button>(buyForCoins).onClick.AddListener(item.UnlockForCoins);
            World.Add<Button>(use).onClick.AddListener(item.UseProduct);
        }

        // The starting-player draw; a tap anywhere on it (its full-screen button) stops the swing.
        private static VotePlayerUICtrl Vote(GameObject parent, Camera camera)
        {
            // The starter's pendulum holds the clock hand. The colored mesh shows one of three
            // materials, for two, three or four players, all white here.
            GameObject go = World.UiObj("VotePlayer", parent);
            GameObject starter = World.UiObj("Starter", go);
            GameObject moving = World.UiObj("Pendulum", starter);
            GameObject hand = World.UiObj("ClockHand", moving);
            GameObject mesh = World.UiObj("ColoredMesh", starter);
            World.Mesh(mesh, World.Mat("Starter", Color.white));
            GameObject hints = World.UiObj("HintsPanel", go);
            VotePlayerUICtrl vote = World.Add<VotePlayerUICtrl>(go, "_starterAnimator", World.Animate(starter, Animations.Starter),
                "_starterColoredMeshObj", mesh, "_starter2PlayerMat", World.Mat("Starter2", Color.white), "_starter3PlayerMat", World.Mat("Starter3", Color.white),
                "_starter4PlayerMat", World.Mat("Starter4", Color.white), "_hintsText", World.Add<Text>(World.UiObj("HintsText", hints)),
                "_clockPivot", moving, "_camera", camera, "_hintsAnimator", World.Animate(hints, Animations.Panel), "_hintsPanel", hints);
            // Two hint texts are given to the starter hints.
            World.Add<StarterHintsData>(go, "_texts", World.ListOf("Bring your bombs to your catapult!", "Knock enemies back to their castle!"));
            World.Add<StarterMovement>(starter, "_votePlayerCtrl", vote, "_starterMovingObj", moving, "_clockHand", hand);
            World.Add<Button>(go).onClick.AddListener(vote.ProcessInput);
            return vote;
        }

        /// <summary>
        /// Returns the result screen's root object, not its ResultCtrl. GameUi finds
        /// CollectionButton under it.
        /// </summary>
        private static GameObject Result(GameObject parent, GameObject resultBg)
        {
            GameObject go = World.UiObj("Result", parent);
            GameObject model = World.UiObj("CharacterModel", World.UiObj("ModelLocator", go));
            Animator modelAnimator = World.Animate(model, Animations.ResultModel);
            GameObject unlocked = World.UiObj("PlaygroundsUnlocked", go);
            World.Animate(unlocked, Animations.Dialog);
            GameObject coins = World.UiObj("CoinsCounter", go);
            CoinsCounter counter = World.Add<CoinsCounter>(coins, "_text", World.Add<Text>(coins));
            GameObject restart = World.UiObj("RestartButton", go);
            GameObject next = World.UiObj("NextLevelButton", go);
            GameObject menu = World.UiObj("MainMenuButton", go);
            // Against an AI winner, the controller gets only the next-level button to disable and
            // an empty list to enable.
            ResultCtrl result = World.Add<ResultCtrl>(go, "_characterAnimator", modelAnimator, "_playAgainBtnObj", restart, "_coinsCounter", counter,
                "_resultBgObj", resultBg, "_playgroundsUnlockedScript", World.Add<PlaygroundsUnlocked>(unlocked),
                "_coinsParticles", World.Particles("CoinsParticles", go), "_videoFunctionalityContainer", World.Inactive(World.UiObj("Video", go)),
                "_facebookFunctionalityContainer", World.Inactive(World.UiObj("Facebook", go)), "_rewardAmountParticles", World.Particles("RewardParticles", go),
                "_brokenGlass", World.UiObj("BrokenGlass", go), "_fbRewardValueText", World.Add<Text>(World.UiObj("FbReward", go)),
                "_advertisementRewardValueText", World.Add<Text>(World.UiObj("AdReward", go)), "_fbSpecialRewardAnimator", PanelAnimator("FbSpecial", go),
                "_videoSpecialRewardAnimator", PanelAnimator("VideoSpecial", go), "_collectionButtonAnimator", PanelAnimator("CollectionButton", go),
                "_nextLevelButtonAnimator", World.Animate(next, Animations.Panel), "_playAgainButtonAnimator", World.Animate(restart, Animations.Panel),
                "_rectTransformForRestartBtnAIWinner", (RectTransform)World.UiObj("RestartButtonAIWinner", go).transform,
                "_restartBtn", World.Add<Button>(restart), "_objectsForDisableIfAI", World.ListOf(next), "_objectsForEnableIfAI", new List<GameObject>());
            World.Add<Button>(World.UiObj("CloseButton", unlocked)).onClick.AddListener(unlocked.GetComponent<PlaygroundsUnlocked>().ProcessCloseButton);
            // The reward containers start inactive. Their buttons are found through the
            // ResultCtrl's transform, which is the Result object itself.
            World.Add<Button>(World.UiObj("FacebookButton", result.transform.Find("Facebook").gameObject)).onClick.AddListener(result.ProcessFacebookButton);
            World.Add<Button>(World.UiObj("VideoButton", result.transform.Find("Video").gameObject)).onClick.AddListener(result.ProcessPlayVideoButton);
            // The restart Button was added in the ResultCtrl arguments above, so here it is
            // fetched rather than added.
            restart.GetComponent<Button>().onClick.AddListener(result.RestartLevel);
            World.Add<Button>(next).onClick.AddListener(result.ProcessStartNextLevelButton);
            World.Add<Button>(menu).onClick.AddListener(result.GoToMainMenu);
            return go;
        }
    }
}
