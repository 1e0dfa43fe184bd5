/*
 * Drives the level scene through the test harness and checks how a round behaves: the countdown
 * and its timeout, the energy panel, pausing, music, and the pause panel's restart and menu
 * buttons. Each test builds a fresh world with Play.Level or Play.World. It then advances frames
 * with Play.Until and reads state from GameController, its PlayersController and UI objects found
 * by path. Taps and presses go through Example.World, and private fields are read or set by name
 * with Example.World.Get and Set. The helpers at the end are shared: MoveOwnCharacter relies on
 * OwnCharacter and on the hexagons its first tap selects, and StartChangedLevel registers a
 * modified level scene before loading it.
 */
using System.Collections.Generic;
using Common;
using Example;
using GOE;
using Playground.Hexagons;
using UI;
using Units.Characters;
using Units.Collectables;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // The round in the level scene: its time, the skip button, pause and resume with the energy panel, music on and
    // off, restart and back to the menu from the pause panel.
    public class RoundTests
    {
        /// <summary>
        /// With a round time of 4 the timer ticks once a second from 3 down to 0, the warning and
        /// time-out sounds play, the turn passes, and the next player's clock starts again at 3.
        /// </summary>
        [Fact]
        public void TimeoutTicksEverySecondAndEndsTheTurn()
        {
            GameController controller = Play.Level(new[] { false, false }, 1, new WorldOptions { RoundTime = 4 });
            // Without SkipButton in the options the skip button is inactive from the start.
            Assert.False(controller.GameUICtrl.transform.Find("SkipButton").gameObject.activeSelf);
            List<float> ticks = new List<float>();
            // Only the first argument, the time shown, is recorded. The listener is added through
            // a static messenger, so the finally block must remove it or it would outlive this
            // test.
            Callback<float, float, float> onTick = (time, roundTime, warning) => ticks.Add(time);
            MessengerGlobal<float, float, float>.AddListener("UI_TIMER_TICK", onTick);
            try
            {
                PlayersController.Player first = controller.PlayersController.GetActualPlayer;
                HashSet<string> sounds = new HashSet<string>();
                // Sound objects under GObjects/Sfx are gathered on every frame of the wait, so one
                // that appears and goes before the turn changes is still seen.
                Assert.True(Play.Until(() =>
                {
                    Transform sfx = GameObject.Find("GObjects/Sfx").transform;
                    for (int i = 0; i < sfx.childCount; i++)
                    {
                        sounds.Add(sfx.GetChild(i).name);
                    }
                    // The wait ends once the actual player differs from the one at the start; 6
                    // seconds leave slack over the round time of 4.
                    return controller.PlayersController.GetActualPlayer != first;
                }, 6f), Flow.Describe());
                // Round time 4 gives exactly four ticks before the handover, ending at 0.
                Assert.Equal(new float[] { 3, 2, 1, 0 }, ticks);
                Assert.Contains("GOE_SFX_Time_WarningBeep", sounds);
                Assert.Contains("GOE_SFX_Time_Out", sounds);
                // After the handover the energy panel's TimeText still shows the last tick.
                Assert.Equal("0", EnergyPanel(controller).transform.Find("TimeText").GetComponent<Text>().text);
                // The fifth tick belongs to the next player's clock, which starts again one below
                // the round time, as the first did.
                Assert.True(Play.Until(() => ticks.Count > 4));
                Assert.Equal(3f, ticks[4]);
            }
            finally
            {
                MessengerGlobal<float, float, float>.RemoveListener("UI_TIMER_TICK", onTick);
            }
            // EngineHost collects exceptions raised inside the engine while frames run, and none
            // are allowed.
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>
        /// With both config flags set, running out of time takes one move from the same player
        /// instead of ending the turn, and the clock starts again.
        /// </summary>
        [Fact]
        public void WithOneMoveAfterTimeoutATimeoutCostsOneMoveAndRestartsTheClock()
        {
            GameController controller = Play.Level(new[] { false, false }, 1, new WorldOptions { RoundTime = 2 });
            // The flags are private fields of Config.Instance, set by name after the level is
            // built; RoundTime 2 keeps the wait short.
            Example.World.Set(Config.Instance, "_takeOnlyOneMoveAfterTimeOut", true);
            Example.World.Set(Config.Instance, "_resetTimerAfterEveryMove", true);
            PlayersController.Player first = controller.PlayersController.GetActualPlayer;
            int moves = first.ActualMovesCount;
            // Waits up to 3 seconds, past the round time of 2, for the first move to be taken
            // away.
            Assert.True(Play.Until(() => first.ActualMovesCount < moves, 3f));
            // Runs half a second of frames with a condition that never holds. This shows that no
            // second move is lost and the turn does not pass right after.
            Play.Until(() => false, 0.5f);
            Assert.Equal(moves - 1, first.ActualMovesCount);
            Assert.Same(first, controller.PlayersController.GetActualPlayer);
            // More than 1 second left out of 2 shows the clock restarted after the lost move
            // rather than running on from 0.
            Assert.True(controller.RemainingTime() > 1f);
        }

        /// <summary>
        /// A powerup picked up mid-turn starts FreezeEnemy, which waits with the enemy targeted.
        /// When time runs out, the action is dropped, the target is cleared, no freeze is applied
        /// and the turn ends.
        /// </summary>
        [Fact]
        public void TimeoutCancelsATargetedActionWaitingForItsTargetThenEndsTheTurn()
        {
            // The skip button lets each player hand over quickly, and Powerups lists only
            // FreezeEnemy.
            GameController controller = Play.Level(new[] { false, false }, 1, new WorldOptions { RoundTime = 6, SkipButton = true,
                Powerups = new[] { "FreezeEnemy" } });
            Button skip = controller.GameUICtrl.transform.Find("SkipButton").GetComponent<Button>();
            PlayersController.Player first = controller.PlayersController.GetActualPlayer;
            // Each player moves once and skips, so when the first player's turn comes back both
            // sides have a character placed by a move; enemy is the one the second player moved.
            Character own = MoveOwnCharacter(first);
            Assert.True(Example.World.Press(skip));
            // Waiting for NextPlayerActionInProgress to clear as well means the handover has
            // finished before the next taps.
            Assert.True(Play.Until(() => controller.PlayersController.GetActualPlayer != first && !controller.NextPlayerActionInProgress, 5f));
            Character enemy = MoveOwnCharacter(controller.PlayersController.GetActualPlayer);
            Assert.True(Example.World.Press(skip));
            Assert.True(Play.Until(() => controller.PlayersController.GetActualPlayer == first && !controller.NextPlayerActionInProgress, 5f));

            // An empty HexNormal next to the own character is one step away, and the powerup is
            // registered on it so that the move picks it up.
            HexNormal place = (HexNormal)own.ActualHexagon.NeighborsHexagons.Find(x => x is HexNormal && x.AttachedUnits.Count == 0);
            // The clone is renamed to FreezeEnemy, dropping the "(Clone)" suffix Unity adds on
            // Instantiate.
            GameObject powerup = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Powerups/FreezeEnemy"));
            powerup.name = "FreezeEnemy";
            controller.GetComponent<PowerupsManager>().RegisterPowerup(powerup, place);
            // Tapping the character selects it and marks the hexagons it can reach, so place must
            // be selected before it is tapped.
            Example.World.TapObject(own.gameObject);
            Assert.True(place.Selectable.IsSelected);
            Example.World.TapObject(place.gameObject, 0f);
            // Once the move lands on the powerup, the targeted action starts and marks the enemy
            // as its target.
            Assert.True(Play.Until(() => enemy.GetIsTargeted(), 3f), Flow.Describe());
            Assert.IsType<Actions.Targeted.FreezeEnemy>(controller.ActualAction);

            // No further input is given: the 6-second round runs out with the action still
            // waiting, and up to 7 seconds are allowed for the turn to pass.
            Assert.True(Play.Until(() => controller.PlayersController.GetActualPlayer != first, 7f), Flow.Describe());
            // After the timeout the enemy is neither targeted nor frozen, so the pending action
            // was dropped and not applied.
            Assert.False(enemy.GetIsTargeted());
            Assert.False(enemy.IsFreezed);
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>
        /// The fill first shows the first player's colour at full progress. It shrinks by one _step
        /// after a move, and after a skip it refills and turns to the second player's colour.
        /// </summary>
        [Fact]
        public void EnergyPanelShowsTheStarterStepsDownPerMoveAndRefillsForTheNextPlayer()
        {
            GameController controller = Play.Level(new[] { false, false }, 1, new WorldOptions { SkipButton = true });
            EnergyPanelNew energy = EnergyPanel(controller).GetComponent<EnergyPanelNew>();
            PlayersController.Player first = controller.PlayersController.GetActualPlayer;
            Image fill = energy.transform.Find("EnergyFill").GetComponent<Image>();
            Assert.True(fill.gameObject.activeInHierarchy);
            Assert.Equal(Example.Prefabs.PlayerColors[first.Id], fill.color);
            // _expectedProgress is the target that the fill's scale moves toward over frames; at
            // the start it holds the full value.
            float full = Example.World.Get<float>(energy, "_expectedProgress");
            Assert.True(full > 0f);

            // The fill grows over frames to within 5% of full, and the panel must also stand at
            // its anchored y of -300.
            Assert.True(Play.Until(() => fill.rectTransform.localScale.x > full * 0.95f && ((RectTransform)energy.transform).anchoredPosition.y == -300f, 3f));

            MoveOwnCharacter(first);
            // One move lowers the target by _step, so full 1 and step 0.2 would give 0.8; the
            // comparison is made to four decimal places.
            float stepped = full - Example.World.Get<float>(energy, "_step");
            Assert.Equal(stepped, Example.World.Get<float>(energy, "_expectedProgress"), 4);
            // The scale follows the target over frames, so it is polled until it comes within 0.05
            // of it.
            Assert.True(Play.Until(() => fill.rectTransform.localScale.x < stepped + 0.05f, 2f));

            Assert.True(Example.World.Press(controller.GameUICtrl.transform.Find("SkipButton").GetComponent<Button>()));
            PlayersController.Player second = null;
            // The assignment inside the lambda keeps the last player read, so second holds the new
            // player when the wait ends.
            Assert.True(Play.Until(() => (second = controller.PlayersController.GetActualPlayer) != first && !controller.NextPlayerActionInProgress, 5f));
            // The target returns to full at once for the next player, while the scale and colour
            // catch up over frames below.
            Assert.Equal(full, Example.World.Get<float>(energy, "_expectedProgress"));
            Color colour = Example.Prefabs.PlayerColors[second.Id];
            // Colour is compared channel by channel within 0.02 and not for equality, since it is
            // reached over frames.
            Assert.True(Play.Until(() => fill.rectTransform.localScale.x > full * 0.95f && Mathf.Abs(fill.color.r - colour.r) < 0.02f
                && Mathf.Abs(fill.color.g - colour.g) < 0.02f && Mathf.Abs(fill.color.b - colour.b) < 0.02f, 2f));
        }

        /// <summary>
        /// Recording y on every frame of the start sequence shows that the panel passes between the
        /// parked and resting values and never leaves that range.
        /// </summary>
        [Fact]
        public void EnergyPanelParkedBelowTheScreenSlidesUpToItsPlace()
        {
            // Resting 50 above its anchor, the panel is parked at -100 until the start shows it.
            List<float> ys = new List<float>();
            // The change runs right after LevelScene.Build inside the registered scene, so the
            // level starts with the panel resting at 50.
            StartChangedLevel(() => ((RectTransform)GameObject.Find("UI/Canvas/GameUI/EnergyPanelNew").transform).anchoredPosition = new Vector2(0f, 50f),
                () => ys.Add(((RectTransform)EnergyPanel(Flow.Controller()).transform).anchoredPosition.y));
            Assert.True(Play.Until(() => ((RectTransform)EnergyPanel(Flow.Controller()).transform).anchoredPosition.y == 50f, 2f));
            Assert.Contains(-100f, ys);
            Assert.Contains(ys, y => y > -100f && y < 50f);
            // The message joins every recorded y, so a failure shows the whole path.
            Assert.True(ys.TrueForAll(y => y >= -100f && y <= 50f), string.Join(" ", ys));
        }

        /// <summary>
        /// The starter's particle effect must appear where the clock hand is on screen, with a
        /// depth between 1 and 2 in front of the main camera.
        /// </summary>
        [Fact]
        public void StarterParticlesStartWhereTheClockHandIsOnScreen()
        {
            // The hand at the tip of its pendulum, off the middle of the screen.
            Vector3 hand = Vector3.zero;
            Vector3 particles = Vector3.zero;
            // Only the first frame on which the effect exists is measured, because particles stays
            // zero until then.
            StartChangedLevel(() => GameObject.Find("UI/Canvas/GameUI/VotePlayer/Starter/Pendulum/ClockHand").transform.localPosition = new Vector3(6f, 0f, 4f), () =>
            {
                VotePlayerUICtrl vote = Flow.Controller().GameUICtrl.VotePlayerCtrl;
                StarterParticles effect = Example.World.Get<StarterParticles>(vote, "_starterParticlesGOE");
                if (effect != null && particles == Vector3.zero)
                {
                    Camera main = GameObject.Find("CameraController/pivot/Main Camera").GetComponent<Camera>();
                    particles = main.WorldToViewportPoint(effect.transform.position);
                    // The hand is measured with the vote panel's own _camera and the particles
                    // with the main camera, so matching viewport x and y means they line up on
                    // screen.
                    hand = Example.World.Get<Camera>(vote, "_camera").WorldToViewportPoint(vote.transform.Find("Starter/Pendulum/ClockHand").position);
                }
            });
            // The hand must be off centre, or an effect that was always centred would pass as
            // well.
            Assert.True(Mathf.Abs(hand.x - 0.5f) > 0.1f, "hand at " + hand);
            Assert.InRange(particles.x, hand.x - 0.02f, hand.x + 0.02f);
            Assert.InRange(particles.y, hand.y - 0.02f, hand.y + 0.02f);
            // Viewport z is the distance in world units from the main camera, so the effect must
            // sit between 1 and 2 units in front of it.
            Assert.InRange(particles.z, 1f, 2f);
        }

        /// <summary>
        /// Skipping hands the turn over at once. The pause button then hides while
        /// NextPlayerActionInProgress holds and comes back when it clears.
        /// </summary>
        [Fact]
        public void SkipButtonEndsTheTurnAndThePauseButtonWaitsForTheNextPlayer()
        {
            GameController controller = Play.Level(new[] { false, false }, 1, new WorldOptions { SkipButton = true });
            GameObject pauseButton = controller.GameUICtrl.transform.Find("GamePause/PauseButton").gameObject;
            Assert.True(Play.Until(() => pauseButton.activeSelf, 1f));
            PlayersController.Player first = controller.PlayersController.GetActualPlayer;
            Assert.True(Example.World.Press(controller.GameUICtrl.transform.Find("SkipButton").GetComponent<Button>()));
            Assert.True(Play.Until(() => controller.PlayersController.GetActualPlayer != first, 1f), Flow.Describe());
            Assert.True(Play.Until(() => !pauseButton.activeSelf, 1f));
            // Checked while the button is hidden, this ties the hidden button to the handover in
            // progress.
            Assert.True(controller.NextPlayerActionInProgress);
            Assert.True(Play.Until(() => pauseButton.activeSelf, 5f));
            Assert.False(controller.NextPlayerActionInProgress);
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>
        /// While the game is paused, touches select nothing and the clock holds; after resuming,
        /// the same tap selects and time runs again.
        /// </summary>
        [Fact]
        public void TouchIsRefusedWhilePausedAndAcceptedAfterResuming()
        {
            GameController controller = Play.Level(new[] { false, false });
            Transform pause = controller.GameUICtrl.transform.Find("GamePause");
            GameObject pauseButton = pause.Find("PauseButton").gameObject;
            GameObject energy = EnergyPanel(controller);
            Assert.True(Play.Until(() => pauseButton.activeInHierarchy, 2f));
            PlayersController.Player player = controller.PlayersController.GetActualPlayer;
            Character character = OwnCharacter(player.Id);

            Assert.True(Example.World.Press(pauseButton.GetComponent<Button>()));
            Assert.True(controller.Paused);
            Assert.True(pause.Find("CorePanel").gameObject.activeSelf);
            // The core panel's glow takes the colour of the player whose turn was paused.
            Assert.Equal(Example.Prefabs.PlayerColors[player.Id], pause.Find("CorePanel/Glow").GetComponent<Image>().color);
            Assert.False(energy.activeSelf);
            // RemainingTime is read after pausing; after one second of frames it must be the same
            // to three decimals.
            float remaining = controller.RemainingTime();
            Example.World.TapObject(character.gameObject);
            Play.Until(() => false, 1f);
            // The tap was refused, so nothing is selected.
            Assert.False(character.Selectable.IsSelected);
            Assert.False(pauseButton.activeSelf);
            Assert.Equal(remaining, controller.RemainingTime(), 3);

            Assert.True(Example.World.Press(pause.Find("CorePanel/ResumeButton").GetComponent<Button>()));
            Assert.True(Play.Until(() => !controller.Paused, 2f));
            Assert.True(energy.activeSelf);
            // The same tap that was ignored while paused now selects the character.
            Example.World.TapObject(character.gameObject);
            Assert.True(character.Selectable.IsSelected);
            // Time kept running after resuming, so less is left than when the pause began.
            Assert.True(remaining > controller.RemainingTime());
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>
        /// Both starts share one new prefs path, so the saved setting carries from the first start
        /// into the second.
        /// </summary>
        [Fact]
        public void MusicTurnedOffIsSavedAndStaysOffAtTheNextStart()
        {
            string prefs = Play.NewPrefsPath();
            AudioSource music = StartLevelFromSplash(prefs);
            Assert.True(music.isPlaying);
            Button off = PressPause().Find("CorePanel/Music/MusicOffButton").GetComponent<Button>();
            Assert.True(Play.Until(() => off.gameObject.activeInHierarchy, 1f));
            Assert.True(Example.World.Press(off));
            // The setting is stored in PlayerPrefs as soon as the button is pressed.
            Assert.Equal(0, PlayerPrefs.GetInt("MUSIC_ENABLED"));
            // The volume falls to 0 over frames after the press.
            Assert.True(Play.Until(() => music.volume == 0f, 2f));

            music = StartLevelFromSplash(prefs);
            // The second start reads MUSIC_ENABLED as 0 from the same prefs and does not start the
            // music.
            Assert.False(music.isPlaying);
            Button on = PressPause().Find("CorePanel/Music/MusicOnButton").GetComponent<Button>();
            Assert.True(Play.Until(() => on.gameObject.activeInHierarchy, 1f));
            Assert.True(Example.World.Press(on));
            Assert.Equal(1, PlayerPrefs.GetInt("MUSIC_ENABLED"));
            // Turning the music on starts playback at once, and the volume then rises to
            // MusicVolume over frames.
            Assert.True(music.isPlaying);
            Assert.True(Play.Until(() => music.volume == GameController.Get().MusicVolume, 2f));
        }

        /// <summary>
        /// Restarting builds a new controller and new units. Resuming in the new scene leaves the
        /// old scene's units paused.
        /// </summary>
        [Fact]
        public void RestartFromThePausePanelLoadsTheLevelAnewAndItPlays()
        {
            GameController controller = Play.Level(new[] { false, false });
            Transform pause = PressPause();
            // The units are taken while paused, before the restart, so each one must still report
            // Paused afterwards.
            Units.Unit[] oldUnits = Object.FindObjectsOfType<Units.Unit>();
            Assert.True(Example.World.Press(pause.Find("CorePanel/RestartButton").GetComponent<Button>()));
            // A controller other than the old one shows that the level was loaded again;
            // StartSequence then takes it to its first move.
            Assert.True(Play.Until(() => Flow.Controller() != null && Flow.Controller() != controller, 5f), Flow.Describe());
            Assert.True(Flow.StartSequence(), Flow.Describe());
            controller = Flow.Controller();
            Assert.Same(controller, GameController.Get());

            // The new scene's pause and resume reach its own units only: the old ones stay as they were left.
            Assert.True(Example.World.Press(PressPause().Find("CorePanel/ResumeButton").GetComponent<Button>()));
            Assert.True(Play.Until(() => !controller.Paused, 2f));
            Assert.All(oldUnits, unit => Assert.True(unit.Paused, unit.GetType().Name));
            // A counted move shows that input reaches the restarted level.
            MoveOwnCharacter(controller.PlayersController.GetActualPlayer);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void MainMenuFromThePausePanelOpensTheMenu()
        {
            Play.Level(new[] { false, false });
            Assert.True(Example.World.Press(PressPause().Find("CorePanel/MainMenuButton").GetComponent<Button>()));
            // Both the loaded level index and Flow.MenuReady must hold, within 10 seconds.
            Assert.True(Play.Until(() => Application.loadedLevel == Example.World.MenuScene && Flow.MenuReady(), 10f), Flow.Describe());
            // With the menu loaded, GameController.Get returns null, so no level controller
            // survives the change of scene.
            Assert.Null(GameController.Get());
            Assert.Empty(EngineHost.Exceptions);
        }

        // Splash, menu, then the level scene with two human players, ready for the first move; returns the music.
        private static AudioSource StartLevelFromSplash(string prefs)
        {
            // A new world on each call, with the same prefs path, stands for starting the program
            // again.
            Play.World(new WorldOptions { PrefsPath = prefs, AiPlayers = new[] { false, false } });
            Assert.True(Flow.SplashToMenu(), Flow.Describe());
            Assert.True(Flow.LoadLevel(1));
            Assert.True(Flow.StartSequence(), Flow.Describe());
            // The music is looked up after the start sequence, in the level scene just loaded.
            return Object.FindObjectOfType<MusicCtrl>().GetComponent<AudioSource>();
        }

        // Waits for the pause button of the level and taps it; returns the pause object.
        private static Transform PressPause()
        {
            // Flow.Controller gives the controller of the current scene, so this also works after
            // a restart, when a test's earlier controller is stale.
            Transform pause = Flow.Controller().GameUICtrl.transform.Find("GamePause");
            Button button = pause.Find("PauseButton").GetComponent<Button>();
            Assert.True(Play.Until(() => button.gameObject.activeInHierarchy, 2f));
            Assert.True(Example.World.Press(button));
            return pause;
        }

        // Taps a character of the player and then a tile it can reach, and waits until the move is counted.
        private static Character MoveOwnCharacter(PlayersController.Player player)
        {
            // The move counter is read first, because a counted move lowers it by exactly one.
            int moves = player.ActualMovesCount;
            Character character = OwnCharacter(player.Id);
            Example.World.TapObject(character.gameObject);
            // After the first tap, the first selected HexNormal among all hexagons becomes the
            // target; which one depends on the order FindObjectsOfType returns.
            Hexagon target = System.Array.Find(Object.FindObjectsOfType<Hexagon>(), x => x.Selectable.IsSelected && x is HexNormal);
            Assert.NotNull(target);
            Example.World.TapObject(target.gameObject, 0f);
            // Five seconds are allowed for the move to finish and the counter to drop.
            Assert.True(Play.Until(() => player.ActualMovesCount == moves - 1, 5f), Flow.Describe());
            return character;
        }

        /// <summary>
        /// Returns the first character whose PlayerId matches, or null when the player has none.
        /// </summary>
        private static Character OwnCharacter(int playerId)
        {
            foreach (Character character in Object.FindObjectsOfType<Character>())
            {
                if (character.PlayerId == playerId)
                {
                    return character;
                }
            }
            return null;
        }

        // Level 1 as the example builds it, changed as another scene might place its UI, through the start sequence
        // with a tap on the draw; watch sees every frame of it.
        private static void StartChangedLevel(System.Action change, System.Action watch)
        {
            // ForcedVoteWinner 0 fixes who begins, so the run does not depend on the draw.
            Play.World(new WorldOptions { AiPlayers = new[] { false, false }, ForcedVoteWinner = 0 });
            // Registering a builder for level 1's index sets how the scene is made: the example's
            // build first, then the change.
            EngineHost.RegisterScene(Example.World.LevelSceneIndex(1), "GreenIsland_Level_ID_1", () =>
            {
                LevelScene.Build();
                change();
            });
            EngineHost.LoadScene(Example.World.LevelSceneIndex(1));
            Assert.True(Play.Until(() =>
            {
                GameController controller = Flow.Controller();
                // watch runs on every polled frame before any press, so it sees the start sequence
                // from its first frame.
                watch();
                // The vote panel waits for a tap on the draw; pressing its button keeps the
                // sequence going with no player present.
                if (controller.GameUICtrl.VotePlayerCtrl.WaitingForInput)
                {
                    Example.World.Press(controller.GameUICtrl.VotePlayerCtrl.GetComponent<Button>());
                }
                // Done once the controller is ready and its state is GAME_IN_PROGRESS; 60 seconds
                // cover the whole start sequence.
                return controller.IsReady && controller.State == (int)GameController.ControllerState.GAME_IN_PROGRESS;
            }, 60f), Flow.Describe());
        }

        private static GameObject EnergyPanel(GameController controller)
        {
            // The panel is looked up under the given controller's GameUI, so callers get the panel
            // of that controller's scene.
            return controller.GameUICtrl.transform.Find("EnergyPanelNew").gameObject;
        }
    }
}
