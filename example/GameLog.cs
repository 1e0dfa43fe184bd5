// A readable log of a game, made by observing it: scene loads, turns, moves with their target tiles, scores, the
// winner and the coins. It listens to the game's messages and looks at the action running on the GameController;
// it decides nothing.
using System;
using System.Collections.Generic;
using Actions;
using Common;
using Playground.Hexagons;
using Units;
using Units.Characters;
using Units.Collectables;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// The constructor registers five handlers on the global messenger and Detach removes the same
    /// five; a log that is not detached keeps its handlers registered and goes on writing. Observe
    /// must be called each frame for the action, tile, bomb, shield and power-up lines, while
    /// turns, scores, bridges and the winner arrive through the messages.
    /// </summary>
    public class GameLog
    {
        private readonly Action<string> _write;
        /// <summary>
        /// Starts as null, so the first Observe always writes a scene line.
        /// </summary>
        private string _sceneName;
        /// <summary>
        /// Compared by reference, so an action is reported once, on the first frame it is the
        /// controller's actual action.
        /// </summary>
        private object _lastAction;
        private int _turn;
        /// <summary>
        /// The tile each character stood on when last seen. A move's starting tile is read from
        /// here before it is updated.
        /// </summary>
        private readonly Dictionary<Character, Hexagon> _tiles = new Dictionary<Character, Hexagon>();
        /// <summary>
        /// The bomb and shield maps hold the last seen flags, so only a change from false to true
        /// is written. A character's first sighting just records its flags.
        /// </summary>
        private readonly Dictionary<Character, bool> _bombs = new Dictionary<Character, bool>();
        private readonly Dictionary<Character, bool> _shields = new Dictionary<Character, bool>();
        /// <summary>
        /// Keeps each power-up's name from when it appeared, so the taken line can still name it
        /// after the power-up leaves the manager's list.
        /// </summary>
        private readonly Dictionary<Powerup, string> _powerups = new Dictionary<Powerup, string>();
        /// <summary>
        /// Each start note is written at most once. The set is cleared when the game starts.
        /// </summary>
        private readonly HashSet<string> _startNotes = new HashSet<string>();

        /// <summary>
        /// One entry per castle hit, holding the scoring player's id; PlayerScored counts a
        /// player's hits by scanning it.
        /// </summary>
        public List<int> Scores { get; } = new List<int>();
        public int Winner { get; private set; } = -1;
        public int Turns { get { return _turn; } }

        public GameLog(Action<string> write)
        {
            _write = write;
            MessengerGlobal<PlayersController.Player, PlayersController.Player>.AddListener("COMMON_PLAYER_CHANGED_END", PlayerChanged);
            MessengerGlobal<int>.AddListener("INGAME_PLAYER_SCORED", PlayerScored);
            MessengerGlobal<int>.AddListener("INGAME_HEALTH_BAR_EMPTY", HealthBarEmpty);
            MessengerGlobal<int>.AddListener("COMMON_GAME_CONTROLLER_STARTED", ControllerStarted);
            MessengerGlobal<int>.AddListener("OPEN_CASTLE_BRIDGE", BridgesOpen);
        }

        public void Detach()
        {
            MessengerGlobal<PlayersController.Player, PlayersController.Player>.RemoveListener("COMMON_PLAYER_CHANGED_END", PlayerChanged);
            MessengerGlobal<int>.RemoveListener("INGAME_PLAYER_SCORED", PlayerScored);
            MessengerGlobal<int>.RemoveListener("INGAME_HEALTH_BAR_EMPTY", HealthBarEmpty);
            MessengerGlobal<int>.RemoveListener("COMMON_GAME_CONTROLLER_STARTED", ControllerStarted);
            MessengerGlobal<int>.RemoveListener("OPEN_CASTLE_BRIDGE", BridgesOpen);
        }

        private void Write(string text)
        {
            if (_write != null)
            {
                // The time is right-aligned in seven characters with one decimal, so at 12.34 s
                // the line starts with "   12.3s".
                _write(string.Format("{0,7:0.0}s  {1}", Time.time, text));
            }
        }

        // Called by the host between frames.
        public void Observe()
        {
            if (Application.loadedLevelName != _sceneName)
            {
                _sceneName = Application.loadedLevelName;
                Write("scene " + Application.loadedLevel + " loaded: " + _sceneName);
            }
            GameObject controllerObj = GameObject.Find("GameController");
            GameController controller = controllerObj != null ? controllerObj.GetComponent<GameController>() : null;
            // Start notes are only looked for while the controller is not ready yet.
            if (controller != null && !controller.IsReady)
            {
                ObserveStart(controller);
            }
            object action = controller != null ? controller.ActualAction : null;
            // Tiles are refreshed only on frames without a new action. On the frame a move
            // appears, _tiles still holds the tile from before it, and that tile is what the move
            // line shows as its origin.
            if (action == null || ReferenceEquals(action, _lastAction))
            {
                RememberTiles(controller);
                return;
            }
            _lastAction = action;
            MoveUnitToHexagon move = action as MoveUnitToHexagon;
            if (move != null)
            {
                Unit unit = World.Get<Unit>(move, "_unit");
                Hexagon target = World.Get<Hexagon>(move, "_hexagon");
                Character character = unit as Character;
                Hexagon from;
                // The line is written only during play, for a character whose earlier tile is
                // known and differs from the target.
                if (character != null && target != null && controller.State == (int)GameController.ControllerState.GAME_IN_PROGRESS
                    && _tiles.TryGetValue(character, out from) && from != target)
                {
                    PlayersController.Player player = ActualPlayer(controller);
                    Character enemy = target.AttachedUnit<Character>();
                    // The move number counts up from the moves left: with 3 allowed and 3 left, it
                    // prints move 1/3. The attack text is added only when an enemy of another
                    // player stands on the target.
                    Write(string.Format("  player {0} moves {1} from {2} to {3}{4} (move {5}/{6})", character.PlayerId, CharacterName(character),
                        TileName(from), TileName(target), enemy != null && enemy.PlayerId != character.PlayerId ? ", attacking " + CharacterName(enemy) : "",
                        player.MaxMovesCount - player.ActualMovesCount + 1, player.MaxMovesCount));
                }
            }
            else if (action is MoveCam && controller.State != (int)GameController.ControllerState.GAME_IN_PROGRESS)
            {
                Write("camera moves to the island");
            }
            else if (action is ShuffleCharactersOnStart)
            {
                Write("characters jump from their docks to random tiles");
            }
            else if (action is DetonateBombOnHexagon)
            {
                Character character = World.Get<Character>(action, "_character");
                Write(string.Format("  player {0} loads a bomb into its catapult", character.PlayerId));
            }
        }

        // The start sequence, as it shows on screen.
        private void ObserveStart(GameController controller)
        {
            // The "gone" note needs "shown" to be noted first, so it cannot appear before the
            // level info has been seen.
            if (Object.FindObjectOfType<Playground.LevelInfo>() != null)
            {
                StartNote("level info shown");
            }
            else if (_startNotes.Contains("level info shown"))
            {
                StartNote("level info gone");
            }
            List<Character> characters = controller.CharactersList();
            // The Count check is needed because TrueForAll is true for an empty list, which would
            // note a replacement before any characters exist.
            if (characters.Count > 0 && characters.TrueForAll(c => c != null && c.name.StartsWith(AppStoreKit.Instance.GetActualCharacter(c.PlayerId))))
            {
                StartNote("characters replaced by the saved models (" + characters[0].name + ", " + characters[characters.Count - 1].name + ")");
            }
            if (characters.Exists(c => c != null && c.RunningFromCastle))
            {
                StartNote("characters run out of the castles to their docks");
            }
            UI.VotePlayerUICtrl vote = controller.GameUICtrl.VotePlayerCtrl;
            if (vote != null && vote.gameObject.activeInHierarchy)
            {
                StartNote("starting-player draw shown");
                if (!vote.WaitingForInput)
                {
                    // Written once the draw no longer waits for a tap, together with the chosen
                    // player.
                    StartNote("starting-player draw stops at player " + vote.WinnerId);
                }
            }
        }

        private void StartNote(string text)
        {
            // HashSet.Add returns false for a text already present, which suppresses repeats.
            if (_startNotes.Add(text))
            {
                Write(text);
            }
        }

        private void BridgesOpen(int playerId)
        {
            Write("castle bridges open");
        }

        private void RememberTiles(GameController controller)
        {
            // Nothing is recorded before the controller is ready, so start-sequence placements are
            // not taken for moves.
            if (controller == null || !controller.IsReady)
            {
                return;
            }
            foreach (Character character in controller.CharactersList())
            {
                if (character == null || character.ActualHexagon == null)
                {
                    continue;
                }
                Hexagon before;
                bool known = _tiles.TryGetValue(character, out before);
                // A beaten character is one whose tile changed to its own dock while its defence
                // is in progress.
                if (known && before != character.ActualHexagon && character.ActualHexagon == character.DockHexagon && character.DefenceInProgress)
                {
                    Write("  player " + character.PlayerId + "'s " + CharacterName(character) + " is beaten and goes back to its castle");
                }
                _tiles[character] = character.ActualHexagon;
                bool hadBomb;
                if (_bombs.TryGetValue(character, out hadBomb) && !hadBomb && character.HasBomb)
                {
                    Write("  player " + character.PlayerId + "'s " + CharacterName(character) + " picks up a bomb");
                }
                _bombs[character] = character.HasBomb;
                bool hadShield;
                if (_shields.TryGetValue(character, out hadShield) && !hadShield && character.HasShield)
                {
                    Write("  player " + character.PlayerId + "'s " + CharacterName(character) + " gets a shield");
                }
                _shields[character] = character.HasShield;
            }
            // Reads the manager's private list. Each power-up on a tile and not yet known is
            // logged as appearing.
            List<Powerup> powerups = World.Get<List<Powerup>>(controller.GetComponent<PowerupsManager>(), "_powerups");
            foreach (Powerup powerup in powerups)
            {
                if (powerup != null && powerup.ActualHexagon != null && !_powerups.ContainsKey(powerup))
                {
                    _powerups[powerup] = powerup.name;
                    Write("  a " + powerup.name + " power-up appears on " + TileName(powerup.ActualHexagon));
                }
            }
            // The loop walks a copy of the keys, because removing entries while enumerating the
            // dictionary itself would throw.
            foreach (Powerup gone in new List<Powerup>(_powerups.Keys))
            {
                if (!powerups.Contains(gone))
                {
                    Write("  the " + _powerups[gone] + " power-up is taken");
                    _powerups.Remove(gone);
                }
            }
        }

        private static PlayersController.Player ActualPlayer(GameController controller)
        {
            return controller.PlayersController.GetActualPlayer;
        }

        // A tile by its place on the island (column, row), since portals trade places with other tiles.
        public static string TileName(Hexagon hexagon)
        {
            if (hexagon == null)
            {
                return "-";
            }
            Vector3 p = hexagon.transform.position;
            // The row comes from z in steps of RowStep. Odd rows sit half a tile to the right, so
            // the 0.5 is taken off before rounding. For example, x = 3.5 on row 1 gives column 3,
            // shown as "(3,1)" followed by the tile type.
            int row = Mathf.RoundToInt(p.z / LevelScene.RowStep);
            int column = Mathf.RoundToInt(p.x - (row % 2 != 0 ? 0.5f : 0f));
            return "(" + column + "," + row + ") " + hexagon.Definition.HexagonType.ToString().ToLowerInvariant();
        }

        // A character by its model name and the number of its dock.
        public static string CharacterName(Character character)
        {
            string dock = character.DockHexagon != null ? character.DockHexagon.name : string.Empty;
            // The dock's name picks the number: a name ending in _1 gives #2, and any other name,
            // or no dock at all, gives #1.
            return character.name + "#" + (dock.EndsWith("_1") ? 2 : 1);
        }

        private void ControllerStarted(int sequence)
        {
            // Only the started message with sequence 2 marks the game's start. Other values are
            // ignored.
            if (sequence != 2)
            {
                return;
            }
            PlayersController.Player player = GameController.ActualPlayer();
            // Turn counting restarts at 1 and start notes are forgotten, so each game logs its own
            // start sequence.
            _turn = 1;
            _startNotes.Clear();
            Write("game started; the draw picked player " + player.Id);
            Write("turn " + _turn + ": player " + player.Id + (player.IsAI ? " (AI)" : " (human)"));
        }

        private void PlayerChanged(PlayersController.Player previous, PlayersController.Player next)
        {
            // Each player change is one more turn after the first, which ControllerStarted sets.
            _turn++;
            Write("turn " + _turn + ": player " + next.Id + (next.IsAI ? " (AI)" : " (human)"));
        }

        private void PlayerScored(int playerId)
        {
            Scores.Add(playerId);
            int count = 0;
            foreach (int id in Scores)
            {
                if (id == playerId)
                {
                    count++;
                }
            }
            Write("  player " + playerId + " hits the enemy castle (" + count + " hits)");
        }

        private void HealthBarEmpty(int playerId)
        {
            // Only the first empty health bar is taken as the winner. Later messages are ignored.
            if (Winner == -1)
            {
                Winner = playerId;
                Write("player " + playerId + " wins: its health bar is empty");
            }
        }
    }
}
