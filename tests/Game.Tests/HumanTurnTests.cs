/*
 * Plays a human's turn by touch in level 1, built on a fixed island, and checks selection
 * highlights, walking, refused targets, attacks, bomb pickup and firing at the castle, passing the
 * turn to the AI and back, touch refusal, health bar capacity and a raw touch case; one test lets
 * two AI players finish a game. Load registers the scene with LevelScene.Build and an optional
 * change, and Start also runs the start sequence and waits for the human's turn. Put places a
 * piece directly with no game move, while Move goes through Select and a tap and checks that one
 * move was spent. Settled and HumanTurn are the conditions that the waits poll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Example;
using Playground.Hexagons;
using UI;
using UI.Result;
using Units;
using Units.Characters;
using Units.Collectables;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    // A human's turn by touch in the example's level scene: player 0 human, player 1 AI, the draw won by the human.
    // The characters start on their docks; a test that needs a position puts the pieces there in the human's first turn
    // (Put), before the AI has moved, so no test hangs on the AI's route or the random sequence.
    public class HumanTurnTests
    {
        /// <summary>
        /// A and B index the human's characters in the order Mine gives them, sorted by dock x: A
        /// has the leftmost dock.
        /// </summary>
        private const int A = 0;
        private const int B = 1;

        // The island of these tests (LevelScene's tile codes, top row = player 1's side, columns -2..2; rows 3..-3): the
        // example's island without its portals, which the start swaps with random tiles.
        private static readonly string[] Island = { "SSSSN", "NNNDN", "0NN00", "ANXNA", "11N1N", "NDNNN", "SSSSN" };

        [Fact]
        public void TwoAiPlayersPlayToAWinner()
        {
            GameController controller = Play.Level(new[] { true, true });
            int emptied = -1;
            // The ternary keeps only the first player id broadcast, so a later bar emptying cannot
            // overwrite it.
            Callback<int> onEmpty = id => emptied = emptied == -1 ? id : emptied;
            MessengerGlobal<int>.AddListener("INGAME_HEALTH_BAR_EMPTY", onEmpty);
            try
            {
                // Two AI players can take a long time, so the game gets up to 900 seconds to
                // finish.
                Assert.True(Play.Until(Flow.GameFinished, 900f), Flow.Describe());
                Assert.True(Play.Until(() => Flow.Result() != null, 5f), Flow.Describe());
            }
            finally
            {
                MessengerGlobal<int>.RemoveListener("INGAME_HEALTH_BAR_EMPTY", onEmpty);
            }
            int winner = Flow.EmptyHealthBarPlayer();
            Assert.True(winner >= 0);
            Assert.Equal(winner, emptied);
            Assert.Equal((int)GameController.ControllerState.GAME_FINISHED, controller.State);
            ResultCtrl result = Flow.Result();
            Assert.True(World.Get<bool>(result, "_winnerSet"));
            Assert.True(World.Get<bool>(result, "_winnerIsAI"));
            // Exactly one health bar is at zero, so the game ended on the first emptied bar.
            Assert.Equal(1, controller.GameUICtrl.HealthBars.Count(bar => World.Get<int>(bar, "_actualCount") == 0));
        }

        [Fact]
        public void SelectHighlightsReachableTilesAndFromTheDockTheSpawnPoints()
        {
            GameController controller = Start();
            Character a = Mine(controller, A);
            Character b = Mine(controller, B);

            List<Hexagon> spawnPoints = controller.Playground.HexagonScripts.FindAll(h => h.Definition.IsSpawnPoint && h.Definition.PlayerId == 0);
            Assert.Equal(4, spawnPoints.Count);
            // From the dock, a selection highlights exactly the four spawn points of player 0.
            AssertSameTiles(spawnPoints, Select(a));

            Move(controller, b, 1, -3);
            // The other character's spawn point is taken by its team-mate now; its own dock is a neighbour.
            AssertSameTiles(spawnPoints.FindAll(h => h != b.ActualHexagon), Select(a));
            Hexagon dock = b.DockHexagon;
            Assert.True(b.ActualHexagon.IsNeighbor(dock));
            // A character that has left its dock is not offered the dock again, even though it
            // stands next to it.
            Assert.DoesNotContain(dock, Select(b));

            Put(b, 2, -1);
            Put(a, 2, -2);
            // From (2,-1): the neighbours, the arrow tile (2,0) and through it (1,-2); not the team-mate's (2,-2), not its own tile.
            AssertSameTiles(new[] { Tile(1, -1), Tile(2, 0), Tile(1, -2) }, Select(b));
        }

        [Fact]
        public void MoveWalksTheShortestPathAndSpendsOneMove()
        {
            GameController controller = Start();
            Character b = Put(Mine(controller, B), 2, -1);
            Hexagon start = b.ActualHexagon;
            Hexagon target = Tile(1, -2);
            List<Hexagon> highlighted = Select(b);
            Assert.False(start.IsNeighbor(target));
            // The expected route is computed over the highlighted tiles, the same set the game may
            // walk through.
            List<Hexagon> expected = Playground.PlayArea.GetHexagonsShortestPath(start, target, highlighted);
            Assert.Equal(2, expected.Count);

            List<Hexagon> visited = new List<Hexagon>();
            World.TapObject(target.gameObject);
            Assert.True(Play.Until(() =>
            {
                // Each new tile under the character is recorded once; the start tile and repeated
                // readings of the same tile are skipped.
                if (b.ActualHexagon != start && (visited.Count == 0 || visited[visited.Count - 1] != b.ActualHexagon))
                {
                    visited.Add(b.ActualHexagon);
                }
                return Settled(controller);
            }, 15f), Flow.Describe());
            Assert.Equal(expected, visited);
            // The human's turn starts with three moves, as the turn-passing test asserts, so one
            // walk leaves two.
            Assert.Equal(2, GameController.ActualPlayer().ActualMovesCount);
        }

        [Fact]
        public void RefusedTargetsSpendNoMoveAndPlayNoNo()
        {
            GameController controller = Start();
            Character a = Mine(controller, A);
            Character b = Mine(controller, B);
            // The enemy detonator next to the own bomb at (1,1), for its carrier.
            Put(b, 0, 1);
            Move(controller, b, 1, 1);
            Assert.True(b.HasBomb);
            // The carrier is refused the enemy detonator at (1,2).
            Refused(controller, b, Tile(1, 2));

            // From (0,-2): the own detonator without a bomb.
            Put(a, 0, -2);
            Assert.False(a.HasBomb);
            Refused(controller, a, Tile(-1, -2));
            // A tile holding an enemy bomb.
            Bomb bomb = Tile(-1, -1).AttachedUnit<Bomb>();
            Assert.NotNull(bomb);
            Assert.Equal(1, bomb.PlayerId);
            Refused(controller, a, Tile(-1, -1));
            // A shielded enemy (as after its Shield power-up).
            Character enemy = Put(Enemy(controller), 0, -1);
            enemy.ActivateShield();
            Refused(controller, a, enemy.ActualHexagon, enemy.gameObject);
            // The shield not only refuses the attack but also keeps the enemy off its dock.
            Assert.False(enemy.IsDocked);
        }

        [Fact]
        public void AttackSendsTheDefenderToItsDockAndRespawnsItsBomb()
        {
            GameController controller = Start();
            // An enemy next to A, carrying its bomb from (-1,-1).
            Character a = Put(Mine(controller, A), 0, -2);
            Character enemy = Put(Enemy(controller), 0, -1);
            // Collect with false hands the bomb straight to the enemy, without a walk.
            enemy.Collect(Tile(-1, -1).AttachedUnit<Bomb>(), false);
            Assert.True(enemy.HasBomb);
            Bomb bomb = enemy.GetComponentInChildren<Bomb>();
            Assert.NotNull(bomb);
            Hexagon enemyTile = enemy.ActualHexagon;
            Select(a);
            World.TapObject(enemy.gameObject);

            bool parked = false;
            bool away = false;
            Assert.True(Play.Until(() =>
            {
                // Both checks are latched inside the poll because the bomb's drop below -1000 and
                // the enemy's drop below -100 are brief positions that may be over before the wait
                // ends.
                parked |= bomb.transform.position.y < -1000f;
                away |= enemy.transform.position.y < -100f;
                // The wait ends only once A stands on the tile the enemy held.
                return Settled(controller) && a.ActualHexagon == enemyTile;
            }, 15f), Flow.Describe());
            Assert.True(enemy.IsDocked);
            Assert.False(enemy.HasBomb);
            Assert.True(parked);
            Assert.True(away);
            // RespawnBombs after the move puts the bomb back on the board, free of any character.
            Assert.True(Play.Until(() => bomb.ActualHexagon != null && Mathf.Abs(bomb.transform.position.y) < 0.5f, 5f), Flow.Describe());
            // The respawned bomb is no longer a child of any character.
            Assert.Null(bomb.GetComponentInParent<Character>());
            // The defender runs out of its castle to the dock again.
            Assert.True(Play.Until(() => enemy.transform.position.y > -1f && Vector3.Distance(enemy.transform.position, enemy.DockHexagon.transform.position) < 0.5f, 10f),
                Flow.Describe());
        }

        [Fact]
        public void SecondAttackWithinTenSecondsEndsNormally()
        {
            GameController controller = Start();
            Character a = Put(Mine(controller, A), 0, -2);
            Character first = Put(Enemy(controller), 0, -1);
            // The second target is the last of player 1's characters, so it differs from the first
            // enemy.
            Character second = controller.CharactersList().Last(c => c.PlayerId == 1);
            Select(a);
            World.TapObject(first.gameObject);
            Assert.True(Play.Until(() => a.AttackInProgress, 5f), Flow.Describe());
            // The start and end times of the first attack give its duration for the timing below.
            float start = Time.time;
            Assert.True(Play.Until(() => !a.AttackInProgress, 5f), Flow.Describe());
            float end = Time.time;
            Assert.True(Play.Until(() => Settled(controller) && a.ActualHexagon == Tile(0, -1), 15f), Flow.Describe());

            // The second attack is under way when the first's trail is removed, ten seconds after that attack ended.
            Put(second, 1, 0);
            // The wait ends half an attack duration before ten seconds after the first attack
            // ended. For example, an attack of 2 seconds ending at t = 30, read at t = 33, gives a
            // wait of 6 seconds, so the second attack starts at 39 and is under way at 40.
            Flow.Wait(end + 10f - (end - start) / 2f - Time.time);
            Select(a);
            World.TapObject(second.gameObject);
            Assert.True(Play.Until(() => Settled(controller) && a.ActualHexagon == Tile(1, 0), 15f), Flow.Describe());
            Assert.True(second.IsDocked);
            // The second attack must end without any exception being recorded by the engine host.
            Assert.Empty(EngineHost.Exceptions);
        }

        // From (2,1) the arrow tile (2,0) reaches (1,-2) over (1,-1); the only walk there goes over the arrow tile.
        [Fact]
        public void ShieldedEnemyOnThePathStopsTheWalkWhereItStarted()
        {
            // The tap on (1,-2) is accepted because it is highlighted, but the walk runs into the
            // shielded enemy on the arrow tile.
            GameController controller = Start();
            Character b = Put(Mine(controller, B), 2, 1);
            Character enemy = Put(Enemy(controller), 2, 0);
            enemy.ActivateShield();
            Assert.Contains(Tile(1, -2), Select(b));
            World.TapObject(Tile(1, -2).gameObject);
            bool attacked = false;
            Assert.True(Play.Until(() =>
            {
                // The latch makes sure that settling is counted only after the attack has
                // happened, and not in the idle moment before the walk starts.
                attacked |= b.AttackInProgress;
                return attacked && Settled(controller);
            }, 15f), Flow.Describe());
            Assert.Same(Tile(2, 1), b.ActualHexagon);
            Assert.Same(Tile(2, 0), enemy.ActualHexagon);
        }

        [Fact]
        public void TargetWhoseOnlyWayATeamMateHoldsIsNotWalkedTo()
        {
            GameController controller = Start();
            Character b = Put(Mine(controller, B), 2, 1);
            Put(Mine(controller, A), 2, 0);
            Assert.Contains(Tile(1, -2), Select(b));
            World.TapObject(Tile(1, -2).gameObject);
            // With a team-mate on the only way there, the tap must settle with no exception logged
            // and leave b on its start tile.
            Assert.True(Play.Until(() => Settled(controller), 15f), Flow.Describe());
            Assert.Empty(EngineHost.Exceptions);
            Assert.Same(Tile(2, 1), b.ActualHexagon);
        }

        [Fact]
        public void WalkingOntoAnOwnBombPicksItUpAndACarrierHoldsOne()
        {
            // The level gives the human a third bomb next to the one at (1,1).
            GameController controller = Start(() => Prefabs.MakeBomb(0, GameObject.Find("GObjects/Bombs")).transform.position = LevelScene.TilePosition(2, 1));
            Character b = Mine(controller, B);
            Hexagon bombTile = Tile(1, 1);
            Bomb bomb = bombTile.AttachedUnit<Bomb>();
            Bomb next = Tile(2, 1).AttachedUnit<Bomb>();
            Assert.Equal(0, bomb.PlayerId);
            Put(b, 0, 1);
            Move(controller, b, 1, 1);

            Assert.Same(bombTile, b.ActualHexagon);
            Assert.True(b.HasBomb);
            // The animator's HasBomb parameter follows the pickup, so the carrying animations are
            // used.
            Assert.True(b.UnitAnimator.GetBool("HasBomb"));
            Assert.Same(b, bomb.GetComponentInParent<Character>());
            Assert.Null(bombTile.AttachedUnit<Bomb>());

            // Onto the next bomb: the carried one is left on the tile it came from.
            Move(controller, b, 2, 1);
            // Single throws unless the carrier holds exactly one bomb, which proves that the first
            // bomb was dropped.
            Assert.Same(next, b.GetComponentsInChildren<Bomb>().Single());
            Assert.Same(bomb, bombTile.AttachedUnit<Bomb>());
            Assert.Null(bomb.GetComponentInParent<Character>());
        }

        [Fact]
        public void CarrierOnItsDetonatorFiresAtTheEnemyCastle()
        {
            GameController controller = Start();
            Character b = Carrier(controller);
            // Carrier spends two of the three moves, so firing is the turn's last move.
            Assert.Equal(1, GameController.ActualPlayer().ActualMovesCount);
            HealthBar bar = controller.GameUICtrl.HealthBars.First(h => h.PlayerId == 0);
            // With two bombs per player, the opponent's bar starts at 2.
            Assert.Equal(2, World.Get<int>(bar, "_actualCount"));
            Transform castle = GameObject.Find("Playground/Castle_1").transform;
            // Segments counts the active Shot_ children of castle 1 before the shot.
            int segments = Segments(castle);

            List<int> scored = new List<int>();
            int moves = 0;
            Callback<int> onScored = id => scored.Add(id);
            Callback<bool, bool> onMove = (changed, timeIsUp) => moves++;
            MessengerGlobal<int>.AddListener("INGAME_PLAYER_SCORED", onScored);
            MessengerGlobal<bool, bool>.AddListener("COMMON_MOVE_PROCESSED", onMove);
            try
            {
                Hexagon detonator = Tile(-1, -2);
                Select(b);
                World.TapObject(detonator.gameObject);
                bool flying = false;
                Assert.True(Play.Until(() =>
                {
                    // The flying bomb exists only during the shot, so its presence is latched
                    // inside the poll.
                    flying |= Object.FindObjectOfType<FlyingBomb>() != null;
                    return scored.Count > 0 && Settled(controller);
                }, 20f), Flow.Describe());
                Assert.True(flying);
                Assert.Equal(new[] { 0 }, scored);
                // The shot and the walk onto the detonator together report one processed move.
                Assert.Equal(1, moves);
                Assert.Equal(1, World.Get<int>(bar, "_actualCount"));
                Assert.Equal(segments - 1, Segments(castle));
                Assert.False(b.HasBomb);
                // After firing, the carrier no longer stands on the detonator.
                Assert.NotSame(detonator, b.ActualHexagon);
                // The turn passed to player 1 because that move was the human's last.
                Assert.Equal(1, GameController.ActualPlayer().Id);
            }
            finally
            {
                MessengerGlobal<int>.RemoveListener("INGAME_PLAYER_SCORED", onScored);
                MessengerGlobal<bool, bool>.RemoveListener("COMMON_MOVE_PROCESSED", onMove);
            }
        }

        [Fact]
        public void FirstEmptyHealthBarEndsTheGameForTheHumanWinner()
        {
            // The level gives the human one bomb: the one at (1,1).
            GameController controller = Start(() => BombAt(0, -2, 1).gameObject.SetActive(false));
            // The coin count is taken before the game so the reward can be checked as a
            // difference.
            int coins = AppStoreKit.Instance.GetActualCoinsCount();
            Move(controller, Carrier(controller), -1, -2);

            Assert.True(Play.Until(() => Flow.Result() != null, 10f), Flow.Describe());
            Assert.Equal((int)GameController.ControllerState.GAME_FINISHED, controller.State);
            Assert.Equal(0, Flow.EmptyHealthBarPlayer());
            ResultCtrl result = Flow.Result();
            Assert.True(World.Get<bool>(result, "_winnerSet"));
            Assert.False(World.Get<bool>(result, "_winnerIsAI"));
            // Winning adds exactly Config.Instance.ResultCoinsReward coins and marks level 1
            // finished in PlayerPrefs.
            Assert.Equal(coins + Config.Instance.ResultCoinsReward, AppStoreKit.Instance.GetActualCoinsCount());
            Assert.Equal(1, PlayerPrefs.GetInt("FINISHED_LEVEL_1"));
            // The winning shot was the turn's last move: the turn still passes behind the result screen.
            Assert.True(Play.Until(() => GameController.ActualPlayer().Id == 1 && controller.RunningCoroutine == string.Empty, 10f), Flow.Describe());
            Flow.Wait(1f);
            // A second later the round timer is still not running behind the result screen.
            Assert.NotEqual(Timer.State.RUNNING, controller.GetComponent<Timer>().TimerState);
        }

        [Fact]
        public void TurnPassesToTheAiAndComesBack()
        {
            GameController controller = Start();
            List<string> log = new List<string>();
            Callback<PlayersController.Player, PlayersController.Player> onStart = (from, to) => log.Add("start " + from.Id + ">" + to.Id);
            Callback<PlayersController.Player, PlayersController.Player> onEnd = (from, to) => log.Add("end " + from.Id + ">" + to.Id);
            Callback<bool, bool> onMove = (changed, timeIsUp) => log.Add("move " + GameController.ActualPlayer().Id);
            MessengerGlobal<PlayersController.Player, PlayersController.Player>.AddListener("COMMON_PLAYER_CHANGED_START", onStart);
            MessengerGlobal<PlayersController.Player, PlayersController.Player>.AddListener("COMMON_PLAYER_CHANGED_END", onEnd);
            MessengerGlobal<bool, bool>.AddListener("COMMON_MOVE_PROCESSED", onMove);
            try
            {
                Character b = Mine(controller, B);
                Move(controller, b, 1, -3);
                Move(controller, b, 2, -2);
                Select(b);
                // The third move is tapped directly instead of through Move, because Move would
                // wait for Settled while the turn is passing.
                World.TapObject(Tile(2, -1).gameObject);
                bool banner = false;
                Assert.True(Play.Until(() =>
                {
                    // The banner is latched when it shows for player 1, because it has ended by
                    // the time the end event is logged.
                    banner |= controller.GameUICtrl.NextPlayerAnmInProgress && GameController.ActualPlayer().Id == 1;
                    return log.Contains("end 0>1");
                }, 15f), Flow.Describe());
                Assert.True(banner);
                Assert.True(Play.Until(() => HumanTurn(controller), 90f), Flow.Describe());
            }
            finally
            {
                MessengerGlobal<PlayersController.Player, PlayersController.Player>.RemoveListener("COMMON_PLAYER_CHANGED_START", onStart);
                MessengerGlobal<PlayersController.Player, PlayersController.Player>.RemoveListener("COMMON_PLAYER_CHANGED_END", onEnd);
                MessengerGlobal<bool, bool>.RemoveListener("COMMON_MOVE_PROCESSED", onMove);
            }
            // The player changes while the third move is processed, so that move already reports the next player.
            Assert.Equal(new[] { "move 0", "move 0", "move 1", "start 0>1", "end 0>1", "move 1", "move 1", "move 0", "start 1>0", "end 1>0" }, log);
            // Back in the human's turn, the move count is reset to three.
            Assert.Equal(3, GameController.ActualPlayer().ActualMovesCount);
        }

        [Fact]
        public void TouchIsRefusedWhilePausedDuringTheAiTurnBeforeReadyAndAtTheEndOfTheRound()
        {
            GameController controller = Load(null);
            // Without the start sequence, the game waits at the vote screen and is not ready yet.
            Assert.True(Play.Until(() => controller.GameUICtrl.VotePlayerCtrl.WaitingForInput, 30f), Flow.Describe());
            Assert.False(controller.IsReady);
            Character a = Mine(controller, A);
            // Before ready, selecting the character highlights nothing.
            Assert.Empty(Select(a));
            Assert.True(Flow.StartSequence(), Flow.Describe());
            // The start replaced the characters by the saved models.
            a = Mine(controller, A);

            Assert.True(World.Press("UI/Canvas/GameUI/GamePause/PauseButton"));
            Assert.True(Play.Until(() => controller.Paused, 5f));
            Assert.Empty(Select(a));
            Assert.True(World.Press("UI/Canvas/GameUI/GamePause/PauseButton"));
            Assert.True(Play.Until(() => !controller.Paused, 5f));
            // After unpausing, selection from the dock again highlights the four spawn points.
            Assert.Equal(4, Select(a).Count);

            // The AI's turn, in the second before it starts moving: nothing else holds the touch, and the touched
            // character is one of the player whose turn it is.
            Character b = Mine(controller, B);
            Move(controller, b, 1, -3);
            Move(controller, b, 2, -2);
            Move(controller, b, 2, -1);
            Assert.True(Play.Until(() => GameController.ActualPlayer().Id == 1 && !controller.ObjectsTouchDisabled && controller.RunningCoroutine == string.Empty
                && !controller.GameUICtrl.NextPlayerAnmInProgress, 15f), Flow.Describe());
            // A tap on a character of the AI, whose turn it is, highlights nothing.
            Assert.Empty(Select(controller.CharactersList().First(c => c.PlayerId == 1)));

            Assert.True(Play.Until(() => HumanTurn(controller), 90f), Flow.Describe());
            // Near the end of the human's next round, with under 0.4 seconds left, selection is
            // refused again.
            Assert.True(Play.Until(() => controller.RemainingTime() < 0.4f, 40f));
            Assert.Empty(Select(a));

            // A fresh level with _ignoreTimer set lets the remaining time go below zero while
            // touch still works.
            controller = Start(() => World.Set(GameObject.Find("GameController").GetComponent<GameController>(), "_ignoreTimer", true));
            a = Mine(controller, A);
            Assert.True(Play.Until(() => controller.RemainingTime() < 0f, 40f));
            Assert.Equal(4, Select(a).Count);
        }

        [Fact]
        public void HealthBarsCountAtMostThreeShots()
        {
            // A fourth bomb for the human: the castle has three segments to hit.
            GameController controller = Start(() =>
            {
                Prefabs.MakeBomb(0, GameObject.Find("GObjects/Bombs")).transform.position = LevelScene.TilePosition(2, 2);
            }, 3);
            // Three bombs per player plus the one added in the change give the human four.
            Assert.Equal(4, Object.FindObjectsOfType<Bomb>().Count(bomb => bomb.PlayerId == 0));
            HealthBar bar = controller.GameUICtrl.HealthBars.First(h => h.PlayerId == 0);
            // The bar still holds three, the number of segments the castle has to hit.
            Assert.Equal(3, World.Get<int>(bar, "_actualCount"));
        }

        [Fact]
        public void FingerDownBeforeTheTouchManagerStartedDoesNotStopATap()
        {
            GameController controller = Start();
            Character a = Mine(controller, A);
            Vector3 p = Camera.main.WorldToScreenPoint(a.transform.position + Vector3.up * 0.35f);
            Vector2 at = new Vector2(p.x, p.y);
            // Finger 1 rests on the screen since before the level's touch manager started, so its Began was never seen.
            Touch resting = new Touch(1, new Vector2(5f, 5f), TouchPhase.Stationary);
            // Finger 0 begins on the character's screen point while finger 1 is only ever
            // Stationary; each SetTouches is followed by one Step so the Began and Ended phases
            // reach separate frames.
            EngineHost.SetTouches(resting, new Touch(0, at, TouchPhase.Began));
            EngineHost.Step();
            EngineHost.SetTouches(resting, new Touch(0, at, TouchPhase.Ended));
            EngineHost.Step();
            // The tap still selects the character, and nothing throws over the unseen finger.
            Assert.True(a.Selectable.IsSelected);
            Assert.Empty(EngineHost.Exceptions);
        }

        // ---- the scene and the touches -----------------------------------------------------------------------

        // The example's level 1 with the human's and the AI's characters on their docks; `change` alters the loaded
        // scene's data before it wakes up.
        private static GameController Load(Action change, int bombs = 2)
        {
            // Player 1 is the AI, the vote winner is fixed at 0, no power-ups are used, and the
            // bombs per player and the island are set by the caller.
            WorldOptions options = new WorldOptions { AiPlayers = new[] { false, true }, ForcedVoteWinner = 0, Powerups = new string[0], BombsPerPlayer = bombs, Island = Island };
            Play.World(options);
            int index = World.LevelSceneIndex(1);
            EngineHost.RegisterScene(index, "GreenIsland_Level_ID_1", () =>
            {
                LevelScene.Build();
                // Turning off the character shuffle keeps every character on its dock, so Mine's
                // dock order stays the same.
                World.Set(GameObject.Find("Config").GetComponent<Config>(), "_charactersShuffleOnStart", false);
                if (change != null)
                {
                    change();
                }
            });
            EngineHost.LoadScene(index);
            // The controller is returned before the start sequence, which Start or the test runs.
            return Flow.Controller();
        }

        private static GameController Start(Action change = null, int bombs = 2)
        {
            GameController controller = Load(change, bombs);
            Assert.True(Flow.StartSequence(), Flow.Describe());
            // HumanTurn is checked once with no wait, so the start sequence must already leave the
            // game in the human's turn.
            Assert.True(HumanTurn(controller));
            return controller;
        }

        private static Character Mine(GameController controller, int index)
        {
            // ElementAt throws if the index is not below the number of the human's characters.
            return controller.CharactersList().Where(c => c.PlayerId == 0).OrderBy(c => c.DockHexagon.transform.position.x).ElementAt(index);
        }

        private static Character Enemy(GameController controller)
        {
            return controller.CharactersList().First(c => c.PlayerId == 1);
        }

        // Puts the character straight on the tile (a set-up, no move of the game): off its dock first, so the game's
        // MoveToHexagon neither jumps nor counts a move.
        private static Character Put(Character character, int column, int row)
        {
            Hexagon tile = Tile(column, row);
            // The character is detached from its old tile first, so that tile no longer holds it
            // once it stands on the new one.
            character.ActualHexagon.DettachUnit(character);
            character.ActualHexagon = tile;
            character.MoveToHexagon(tile, true);
            return character;
        }

        private static Hexagon Tile(int column, int row)
        {
            Vector3 p = LevelScene.TilePosition(column, row);
            // A tile matches when its centre lies within 0.1 units of the computed position; First
            // throws if none does.
            return GameController.Get().Playground.HexagonScripts.First(h => Vector3.Distance(h.transform.position, p) < 0.1f);
        }

        private static Bomb BombAt(int playerId, int column, int row)
        {
            Vector3 p = LevelScene.TilePosition(column, row);
            // The true argument includes inactive bombs, so a bomb that a change disabled can
            // still be found.
            return GameObject.Find("GObjects/Bombs").GetComponentsInChildren<Bomb>(true)
                .First(bomb => bomb.PlayerId == playerId && Vector3.Distance(bomb.transform.position, p) < 0.1f);
        }

        private static bool Settled(GameController controller)
        {
            // Settled needs no running action, no catapult sequence, and every character still and
            // idle.
            return controller.RunningCoroutine == string.Empty && !controller.CatapultSequenceInProgress
                && controller.CharactersList().TrueForAll(c => !c.IsMoving && c.IsInIdle());
        }

        private static bool HumanTurn(GameController controller)
        {
            // Besides Settled, it requires player 0 to hold the turn, touch enabled, no banner and
            // no AI run in progress.
            return GameController.ActualPlayer().Id == 0 && !controller.ObjectsTouchDisabled && !controller.GameUICtrl.NextPlayerAnmInProgress
                && !controller.GetComponent<AI.AIPlayer>().InProgress && Settled(controller);
        }

        // Taps the character; the tiles it may go to.
        private static List<Hexagon> Select(Character character)
        {
            // A tap on a selected character drops the selection, so such a character is deselected
            // first and the next tap always selects it anew.
            if (character.Selectable.IsSelected)
            {
                World.TapObject(character.gameObject);
            }
            World.TapObject(character.gameObject);
            return GameController.Get().Playground.GetHighlightedHexagons();
        }

        private static void Move(GameController controller, Character character, int column, int row)
        {
            Hexagon target = Tile(column, row);
            int moves = GameController.ActualPlayer().ActualMovesCount;
            Assert.True(Select(character).Contains(target), character.name + " cannot reach " + GameLog.TileName(target) + "\n" + Flow.Describe());
            World.TapObject(target.gameObject);
            Assert.True(Play.Until(() => Settled(controller), 20f), Flow.Describe());
            // When only one move was left, the turn passes and the count belongs to the next
            // player, so the count is checked only when more than one remained.
            Assert.True(moves == 1 || GameController.ActualPlayer().ActualMovesCount == moves - 1, Flow.Describe());
        }

        // B takes its bomb at (1,1) and stands next to the own detonator (-1,-2), the turn's last move left.
        private static Character Carrier(GameController controller)
        {
            Character b = Put(Mine(controller, B), 0, 1);
            Move(controller, b, 1, 1);
            Put(b, 1, -2);
            Move(controller, b, 0, -2);
            Assert.True(b.HasBomb);
            return b;
        }

        private static void Refused(GameController controller, Character character, Hexagon target, GameObject tapped = null)
        {
            Hexagon from = character.ActualHexagon;
            int moves = GameController.ActualPlayer().ActualMovesCount;
            Assert.Contains(target, Select(character));
            World.TapObject(tapped ?? target.gameObject);
            // The refusal animation is matched by the hash of its full state path, with the
            // WithBomb variant for a carrier.
            int noNo = Animator.StringToHash("Base Layer.NoNo" + (character.HasBomb ? "WithBomb" : string.Empty));
            Assert.True(Play.Until(() => character.UnitAnimator.GetCurrentAnimatorStateInfo(0).nameHash == noNo, 2f), Flow.Describe());
            Assert.True(Play.Until(() => Settled(controller), 10f), Flow.Describe());
            Assert.Same(from, character.ActualHexagon);
            // A refusal leaves the piece in place, spends no move and keeps the human's turn.
            Assert.Equal(moves, GameController.ActualPlayer().ActualMovesCount);
            Assert.Equal(0, GameController.ActualPlayer().Id);
        }

        private static int Segments(Transform castle)
        {
            int count = 0;
            for (int i = 0; i < castle.childCount; i++)
            {
                // Only active children whose names start with "Shot_" count as segments.
                count += castle.GetChild(i).name.StartsWith("Shot_") && castle.GetChild(i).gameObject.activeSelf ? 1 : 0;
            }
            return count;
        }

        private static void AssertSameTiles(IEnumerable<Hexagon> expected, IEnumerable<Hexagon> actual)
        {
            // Both sides are compared as sorted tile names, so order does not matter but
            // duplicates do.
            Assert.Equal(expected.Select(GameLog.TileName).OrderBy(x => x), actual.Select(GameLog.TileName).OrderBy(x => x));
        }
    }
}
