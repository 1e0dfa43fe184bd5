/*
 * Drives arrow tiles by taps and drags in a loaded level and checks what changes: the reachable
 * tiles, the headings, the move count, and refusals while another tile is up, while a tile sleeps,
 * or near the end of the round. It also checks how tiles behave when a round times out with one
 * still up, and how the level config shapes them at start. The helpers Lift, Turn and Lower must
 * run in that order, because Turn drags only a lifted tile and Lower taps it back down. Each test
 * first waits for the controller's RunningCoroutine to be empty so that no start-up action is
 * still running when the taps come.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using Example;
using Playground.Hexagons;
using Units.Characters;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Arrow tiles in the example's level scene: lifted and lowered by taps, turned by the drag events its scene wires.
    public class ArrowTilesTests
    {
        [Fact]
        public void LiftTurnAndDropChangesTheReachableTilesAndSpendsAMove()
        {
            // With this seed the start shuffle puts a character of the starting player next to an arrow tile.
            GameController controller = Play.Level(new[] { false, false }, 1, new WorldOptions { Seed = 8 });
            Assert.True(Play.Until(() => controller.RunningCoroutine == string.Empty));
            PlayersController.Player player = controller.PlayersController.GetActualPlayer;
            Character character = null;
            HexArrows tile = null;
            foreach (Character c in Object.FindObjectsOfType<Character>().Where(x => x.PlayerId == player.Id))
            {
                foreach (HexArrows arrows in GameController.HexArrowsScripts())
                {
                    // Only the x and z components are compared, so height differences do not
                    // matter; a tile within 1.1 units horizontally counts as next to the
                    // character. The loops keep the last matching pair, not the first.
                    Vector3 d = arrows.transform.position - c.ActualHexagon.transform.position;
                    if (new Vector2(d.x, d.z).magnitude < 1.1f)
                    {
                        character = c;
                        tile = arrows;
                    }
                }
            }
            // Flow.Describe() is the failure message, so a failed search reports the game state.
            Assert.True(tile != null, Flow.Describe());
            List<Hexagon> reachableBefore = Reachable(character);
            // The count is read before the lift so the later check can prove that exactly one move
            // was spent on the turn.
            int moves = player.ActualMovesCount;

            Lift(tile);
            int heading = Turn(tile, 120f);
            Lower(tile);

            // The modulo makes a reading of 360 compare equal to the heading 0 that Turn returns.
            Assert.Equal(heading, Mathf.RoundToInt(tile.transform.eulerAngles.y) % 360);
            Assert.Equal(moves - 1, player.ActualMovesCount);
            List<Hexagon> reachableAfter = Reachable(character);
            Assert.NotEqual(reachableBefore, reachableAfter);
            // The tile's move neighbours, without the character's own tile, must all be
            // highlighted after the turn, which ties the new reachable set to the new arrow
            // direction.
            List<Hexagon> targets = tile.NeighborsForMove().Where(x => x != character.ActualHexagon).ToList();
            Assert.NotEmpty(targets);
            Assert.All(targets, x => Assert.Contains(x, reachableAfter));
        }

        [Fact]
        public void LiftIsRefusedWhileAnotherTileIsUpOrTheRoundEnds()
        {
            GameController controller = Play.Level(new[] { false, false });
            Assert.True(Play.Until(() => controller.RunningCoroutine == string.Empty));
            HexArrows first = Tile("Hex_-2_0");
            HexArrows second = Tile("Hex_2_0");
            GameObject pauseButton = GameObject.Find("UI/Canvas/GameUI/GamePause/PauseButton");
            PlayersController.Player player = controller.PlayersController.GetActualPlayer;
            int moves = player.ActualMovesCount;

            Lift(first);
            // The controller flag and the hidden pause button both show that a tile is up; the
            // wait gives the UI up to a second to hide the button.
            Assert.True(controller.SomeArrowIsUp);
            Assert.True(Play.Until(() => !pauseButton.activeSelf, 1f));
            World.TapObject(second.gameObject);
            // Play.Until returning false over half a second means the tap never set the second
            // tile moving.
            Assert.False(Play.Until(() => second.IsMoving, 0.5f));

            // The second tile is touched while the first one is still on its way down.
            World.TapObject(first.gameObject);
            World.TapObject(second.gameObject);
            Assert.False(Play.Until(() => second.IsMoving, 0.5f));
            // The state is read with no wait, so the first tile counts as DOWN as soon as its
            // lowering tap is taken, even before it has finished moving.
            Assert.Equal(HexArrows.SelectionState.DOWN, first.GetSelectionState);
            Assert.False(controller.SomeArrowIsUp);
            Assert.True(Play.Until(() => pauseButton.activeSelf, 1f));

            // The refused tile only lost its selection: a touch neither lowers it nor spends a move; the next lifts it.
            World.TapObject(second.gameObject);
            Assert.False(Play.Until(() => second.IsMoving, 0.5f));
            Assert.Equal(moves, player.ActualMovesCount);
            Lift(second);
            Lower(second);
            // Lifting and lowering without a turn leaves the move count unchanged, unlike the
            // first test, where a turn spends one move.
            Assert.Equal(moves, player.ActualMovesCount);

            // This waits up to 40 seconds until at most 1.4 seconds of the round remain, while the
            // same player still holds the turn.
            Assert.True(Play.Until(() => controller.RemainingTime() <= 1.4f, 40f));
            Assert.Same(player, controller.PlayersController.GetActualPlayer);
            World.TapObject(first.gameObject);
            // The state is read right after the tap with no wait: a tap this close to the end of
            // the round must be refused at once.
            Assert.Equal(HexArrows.SelectionState.DOWN, first.GetSelectionState);
            Assert.False(first.IsMoving);
        }

        [Fact]
        public void TurnedTileSleepsUntilThePlayerChangesAgain()
        {
            GameController controller = Play.Level(new[] { false, false });
            Assert.True(Play.Until(() => controller.RunningCoroutine == string.Empty));
            PlayersController players = controller.PlayersController;
            PlayersController.Player first = players.GetActualPlayer;
            HexArrows tile = Tile("Hex_-2_0");
            HexArrows other = Tile("Hex_2_0");

            Lift(tile);
            Turn(tile, 120f);
            Lower(tile);
            // A tile turned in the player's own turn is still awake immediately after it is
            // lowered.
            Assert.False(tile.IsSleeping);

            // The round runs out; the tile sleeps through the other player's turn.
            Assert.True(Play.Until(() => tile.IsSleeping, 40f), Flow.Describe());
            Assert.NotSame(first, players.GetActualPlayer);
            // The wait also covers the next-player banner, so a refused tap can only come from the
            // sleeping tile and not from the banner animation.
            Assert.True(Play.Until(() => controller.RunningCoroutine == string.Empty && !controller.GameUICtrl.NextPlayerAnmInProgress));
            World.TapObject(tile.gameObject);
            Assert.False(Play.Until(() => tile.IsMoving, 0.5f));
            // Another tile still lifts and lowers normally in this turn, so the refusal is
            // particular to the sleeping tile.
            Lift(other);
            Lower(other);

            // A second round timeout brings the turn back to the first player, and the tile wakes;
            // the final Lift asserts that it rises again.
            Assert.True(Play.Until(() => !tile.IsSleeping, 40f), Flow.Describe());
            Assert.Same(first, players.GetActualPlayer);
            Assert.True(Play.Until(() => controller.RunningCoroutine == string.Empty && !controller.GameUICtrl.NextPlayerAnmInProgress));
            Lift(tile);
        }

        [Fact]
        public void TileLeftUpAtTheTimeoutComesDownAndTheTurnComesBackFromTheAi()
        {
            // A four-second round with player 1 as AI, so the timeout arrives while the lifted
            // tile is still up.
            GameController controller = Play.Level(new[] { false, true }, 1, new WorldOptions { RoundTime = 4, ForcedVoteWinner = 0 });
            Assert.True(Play.Until(() => controller.RunningCoroutine == string.Empty));
            PlayersController players = controller.PlayersController;
            PlayersController.Player human = players.GetActualPlayer;
            HexArrows tile = Tile("Hex_-2_0");

            Lift(tile);
            // Within six seconds the round ends and the turn leaves the human, with the tile still
            // up.
            Assert.True(Play.Until(() => players.GetActualPlayer != human, 6f), Flow.Describe());
            // The tile then comes down by itself within two seconds and stops moving.
            Assert.True(Play.Until(() => tile.GetSelectionState == HexArrows.SelectionState.DOWN && !tile.IsMoving, 2f), Flow.Describe());
            // The AI turn must end and hand the turn back to the human within 60 seconds.
            Assert.True(Play.Until(() => players.GetActualPlayer == human, 60f), Flow.Describe());
        }

        [Fact]
        public void LevelConfigTurnsTilesToTheirForcedAngleAtStartAndCanLockThem()
        {
            // A level whose inspector asks for arrows shuffled at start, forced angles on its tiles and no manual turning.
            Play.World(new WorldOptions { AiPlayers = new[] { false, false } });
            // The scene is loaded without the start sequence, so the Config fields and tile fields
            // can be set before Flow.StartSequence runs.
            EngineHost.LoadScene(World.LevelSceneIndex(1));
            World.Set(Config.Instance, "_arrowsShuffleOnStart", true);
            World.Set(Config.Instance, "_arrowsManualRotationEnabled", false);
            HexArrows[] tiles = { Tile("Hex_-2_0"), Tile("Hex_2_0") };
            // This precondition checks that the tiles start at different headings; without it, the
            // equal headings after the start would prove nothing.
            Assert.NotEqual(Mathf.RoundToInt(tiles[0].transform.eulerAngles.y), Mathf.RoundToInt(tiles[1].transform.eulerAngles.y));
            foreach (HexArrows tile in tiles)
            {
                World.Set(tile, "_forcedRotationAngle", 60);
            }
            Assert.True(Flow.StartSequence(), Flow.Describe());
            GameController controller = Flow.Controller();
            // The wait covers both tiles' lift and rotation, so the headings are read only after
            // the start animation has ended.
            Assert.True(Play.Until(() => controller.RunningCoroutine == string.Empty && tiles.All(x => !x.IsMoving && !x.IsRotating)));

            Assert.Equal(Mathf.RoundToInt(tiles[0].transform.eulerAngles.y), Mathf.RoundToInt(tiles[1].transform.eulerAngles.y));
            World.TapObject(tiles[0].gameObject);
            // With manual rotation disabled, a tap no longer lifts the tile.
            Assert.False(Play.Until(() => tiles[0].IsMoving, 0.5f));
        }

        [Fact]
        public void StartShuffleOfTheArrowsEndsBeforeTheGameIsReady()
        {
            Play.World(new WorldOptions { AiPlayers = new[] { false, false } });
            EngineHost.LoadScene(World.LevelSceneIndex(1));
            World.Set(Config.Instance, "_arrowsShuffleOnStart", true);
            Assert.True(Flow.StartSequence(), Flow.Describe());
            // Flow.StartSequence has already returned, so the assertion runs with no wait: every
            // tile must already be still, unrotated and back at height 0.01 or lower.
            Assert.All(GameController.HexArrowsScripts(), x => Assert.False(x.IsMoving || x.IsRotating || x.transform.position.y > 0.01f));
        }

        private static HexArrows Tile(string name)
        {
            // GameObject.Find returns null for an unknown path, so a wrong name fails here with a
            // NullReferenceException.
            return GameObject.Find("Playground/HexagonsContainer/" + name).GetComponent<HexArrows>();
        }

        // The tiles a touch on the character highlights (the character is touched again to drop the selection).
        private static List<Hexagon> Reachable(Character character)
        {
            // Waiting for idle first keeps the tap from landing while an action is running.
            Assert.True(Play.Until(() => GameController.Get().RunningCoroutine == string.Empty));
            World.TapObject(character.gameObject);
            List<Hexagon> reachable = GameController.Get().Playground.GetHighlightedHexagons();
            Assert.NotEmpty(reachable);
            World.TapObject(character.gameObject);
            // Checking that the highlight is empty ensures that the next read of the reachable
            // tiles starts from no selection.
            Assert.Empty(GameController.Get().Playground.GetHighlightedHexagons());
            return reachable;
        }

        private static void Lift(HexArrows tile)
        {
            World.TapObject(tile.gameObject);
            // The tile gets up to one second to reach the UP state.
            Assert.True(Play.Until(() => tile.GetSelectionState == HexArrows.SelectionState.UP, 1f), Flow.Describe());
        }

        private static void Lower(HexArrows tile)
        {
            World.TapObject(tile.gameObject);
            // The state alone can read DOWN while the tile is still descending, so this also waits
            // for IsMoving to clear.
            Assert.True(Play.Until(() => tile.GetSelectionState == HexArrows.SelectionState.DOWN && !tile.IsMoving, 1f), Flow.Describe());
        }

        // A finger drag around the lifted tile's screen position by the given angle; returns the heading it should snap to.
        private static int Turn(HexArrows tile, float degrees)
        {
            // The target heading is the current heading plus the drag angle, snapped to a multiple
            // of 60 and wrapped: 0 + 120 gives 120, and 300 + 120 = 420, which snaps to 420 and
            // wraps to 60.
            int heading = Mathf.RoundToInt((tile.transform.eulerAngles.y + degrees) / 60f) * 60 % 360;
            Vector3 screen = Camera.main.WorldToScreenPoint(tile.transform.position);
            Vector2 centre = new Vector2(screen.x, screen.y);
            float radians = degrees * Mathf.Deg2Rad;
            // The drag starts 100 pixels straight above the tile's screen centre and ends 100
            // pixels out at the given angle, clockwise on screen, because x uses sin and y uses
            // cos; for 120 degrees the end offset is about (86.6, -50).
            World.DragObject(tile.gameObject, centre + new Vector2(0f, 100f), centre + new Vector2(Mathf.Sin(radians), Mathf.Cos(radians)) * 100f);
            Assert.True(Play.Until(() => !tile.IsRotating, 1f));
            return heading;
        }
    }
}
