/*
 * Holds game-wide settings for a scene. It combines compile-time constants for level number
 * ranges, scene object paths and tuning values with per-scene options that are serialized on the
 * component and exposed through read-only properties. Awake caches the UI canvas scale factor and
 * publishes the component as the static Instance, so other code reads settings through
 * Config.Instance. Nothing here changes the serialized options at runtime; each property just
 * returns its stored field.
 */
using UnityEngine;
using valdetix;

namespace Common
{
    public class Config : MonoBehaviourExtend
    {
        //Layers
        #region Layers

        public const int SCENE_MAINMENU = 1;

        /// <summary>
        /// Each level group is a pair of first and last numbers, and the groups leave gaps: green
        /// island ends at 6 while frozen lake starts at 25.
        /// </summary>
        public const int LEVEL_GREEN_ISLAND_SINGLE_PLAYER_FIRST = 1;
        public const int LEVEL_GREEN_ISLAND_SINGLE_PLAYER_LAST = 6;

        public const int LEVEL_FROZEN_LAKE_SINGLE_PLAYER_FIRST = 25;
        public const int LEVEL_FROZEN_LAKE_SINGLE_PLAYER_LAST = 30;

        public const int LEVEL_VOLCANO_SINGLE_PLAYER_FIRST = 49;
        #endregion
        
        //Paths
        #region Paths
        public const string EDITOR_PATH_RUNTIME = "Runtime";
        public const string EDITOR_PATH_PLAYGROUND = "Playground";
        /// <summary>
        /// Paths are slash-separated from a root object, so the hexagons container sits under the
        /// Playground object named above.
        /// </summary>
        public const string EDITOR_PATH_HEXAGONS_CONTAINER = "Playground/HexagonsContainer";
        public const string EDITOR_PATH_BOMBS_CONTAINER = "GObjects/Bombs";
        public const string EDITOR_PATH_CHARACTERS_CONTAINER = "GObjects/Characters";
        /// <summary>
        /// The players controller, game controller and powerups manager paths all point at the same
        /// GameController object, so renaming that object means changing all three.
        /// </summary>
        public const string EDITOR_PATH_PLAYERS_CONTROLLER = "GameController";
        public const string EDITOR_PATH_GAME_CONTROLLER = "GameController";
        public const string PATH_POWERUPS_MANAGER = "GameController";
        #endregion

        //Constants
        #region Constants

        public const float CHARACTERS_OFFSET_Y = 0.01f;
        public const float MUSIC_FADE_LERP_FACTOR = 0.5f;

        #endregion


        


        //Game
        #region Static Serialized
        [SerializeField]
        private Canvas _UICanvas;

        /// <summary>
        /// These fields are hidden from the default inspector but still serialized, so values saved
        /// in the scene override initializer defaults such as true here.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        private bool _arrowsRotationCountedAsMove = true;
        [HideInInspector]
        [SerializeField]
        private bool _arrowsSleepingModeEnabled = true;
        [HideInInspector]
        [SerializeField]
        private bool _arrowsManualRotationEnabled = true;
        [HideInInspector]
        [SerializeField]
        private bool _resetTimerAfterEveryMove;
        [SerializeField]
        [HideInInspector]
        private bool _takeOnlyOneMoveAfterTimeOut;
        /// <summary>
        /// This field has no initializer, so it is zero unless the scene stores another value.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private int _roundTime;
        [SerializeField]
        [HideInInspector]
        private bool _arrowsShuffleOnStart;
        [HideInInspector]
        [SerializeField]
        private bool _shufflePortalsOnPlayerChange = true;
        [SerializeField]
        [HideInInspector]
        private bool _shuffleBothUsedPortalsAfterUse;
        [HideInInspector]
        [SerializeField]
        private bool _charactersShuffleOnStart = true;
        [HideInInspector]
        [SerializeField]
        private bool _charactersMovedByDragging = true;

        [HideInInspector]
        [SerializeField]
        private Color _fogColor;
        [SerializeField]
        [HideInInspector]
        private Color _ambientLight;

        [HideInInspector]
        [SerializeField]
        private bool _powerupsGeneratorEnabled = true;

        /// <summary>
        /// Coin rewards default to 3, 10 and 5 on a newly added component, and saved scene values
        /// replace them.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        private int _resultCoinsReward = 3;
        [HideInInspector]
        [SerializeField]
        private int _videoCoinsReward = 10;
        [HideInInspector]
        [SerializeField]
        private int _facebookCoinsReward = 5;

        [HideInInspector]
        [SerializeField]
        private bool _isTutorial;
        //UI
        [HideInInspector]
        [SerializeField]
        private bool _skipButtonDisabled = true;
        #endregion

        /// <summary>
        /// The scale factor is a snapshot taken once in Awake, so later changes to the canvas scale
        /// are not seen here.
        /// </summary>
        private float _scaleFactor;
        public float ScaleFactor { get { return _scaleFactor; } }

        //QueueMoves

        public bool ArrowsRotationCountedAsMove { get { return _arrowsRotationCountedAsMove; } }
        public bool ArrowsSleepingModeEnabled { get { return _arrowsSleepingModeEnabled; } }
        public bool ArrowsManualRotationEnabled { get { return _arrowsManualRotationEnabled; } }
        public bool ArrowsShuffleOnStart { get { return _arrowsShuffleOnStart; } }
        public int RoundTime { get { return _roundTime; } }
        public bool ResetTimerAfterEveryMove { get { return _resetTimerAfterEveryMove; } }
        public bool TakeOnlyOneMoveAfterTimeOut { get { return _takeOnlyOneMoveAfterTimeOut; } }
        public bool ShufflePortalsOnPlayerChange { get { return _shufflePortalsOnPlayerChange; } }
        public bool ShuffleBothUsedPortalsAfterUse { get { return _shuffleBothUsedPortalsAfterUse; } }
        public bool CharactersShuffleOnStart { get { return _charactersShuffleOnStart; } }
        public bool CharactersMovedByDragging { get { return _charactersMovedByDragging; } }

        //World
        public Color FogColor { get { return _fogColor; } }
        /// <summary>
        /// This property is backed by _ambientLight despite the different property name.
        /// </summary>
        public Color AmbientColor { get { return _ambientLight; } }
        public bool PowerupsGeneratorEnabled { get { return _powerupsGeneratorEnabled; } }
        public bool IsTutorial { get { return _isTutorial; } }
        public int ResultCoinsReward { get { return _resultCoinsReward; } }
        public int VideoCoinsReward { get { return _videoCoinsReward; } }
        public int FBCoinsReward { get { return _facebookCoinsReward; } }

        //UI
        public bool SkipButtonDisabled { get { return _skipButtonDisabled; } }

        /// <summary>
        /// Instance stays null until Awake runs, so code reading it earlier gets null; with several
        /// Config components, the last one to wake wins.
        /// </summary>
        public static Config Instance { get; private set; }

        void Awake()
        {
            // _UICanvas must be assigned, because otherwise this line throws and Instance is never
            // set.
            _scaleFactor = _UICanvas.scaleFactor;
            Config.Instance = this;
        }

    }
}
