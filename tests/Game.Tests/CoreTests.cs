/*
 * Tests the mechanics beneath play: the GameCtrl action queue and its ordering rules,
 * MessengerGlobal channels keyed by both name and type arguments, stopping an endlessly looping
 * sound effect, turn passing in PlayersController, and neighbour and shortest-path search on a
 * generated board. Recorded is a GCAction that writes its start and end to a shared list, so the
 * order in which the controller runs actions can be asserted. Messenger listeners are static, so
 * the test removes them in a finally block to keep them from reaching other tests.
 */
using System.Collections;
using System.Collections.Generic;
using Common;
using Example;
using Playground;
using Playground.AreaGenerators;
using Playground.Hexagons;
using UnityEngine;
using valdetix;
using Xunit;

namespace Game.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// An action that appends "name start" before its coroutine and "name end" after it; when
        /// Seconds is above zero, it waits that long between the two entries.
        /// </summary>
        private class Recorded : GameCtrl.GCAction
        {
            public readonly List<string> Log;
            public readonly string Name;
            public readonly float Seconds;

            public Recorded(List<string> log, string name, float seconds)
            {
                Log = log;
                Name = name;
                Seconds = seconds;
                // With zero seconds, no coroutine is used, so the start and end entries are logged
                // back to back.
                UseCoroutine = seconds > 0f;
            }

            public override GameCtrl.GCResult DoActionBeforeCoroutine(GameCtrl controller)
            {
                Log.Add(Name + " start");
                // A null result carries nothing back to the controller.
                return null;
            }

            public override IEnumerator DoActionCoroutine(GameCtrl controller)
            {
                yield return new WaitForSeconds(Seconds);
            }

            public override GameCtrl.GCResult DoActionAfterCoroutine(GameCtrl controller)
            {
                Log.Add(Name + " end");
                return null;
            }

            public override string ToString()
            {
                // The controller's RunningCoroutine reports an action through this name, which the
                // queue test reads.
                return Name;
            }
        }

        [Fact]
        public void ActionQueueRunsImmediateBesideQueuedInOrderAndPrioritizedFirst()
        {
            GameController controller = Play.Level(new[] { false, false });
            Assert.Same(controller, GameController.Get());
            Assert.True(Play.Until(() => controller.RunningCoroutine == string.Empty));

            List<string> log = new List<string>();
            Recorded running = new Recorded(log, "running", 1f);
            running.AddPrioritizedActionOnEnd(new Recorded(log, "prioritized", 0.1f));
            // The queue is idle, so running starts on Push and logs its start right away, then
            // holds the controller for one second.
            GameCtrl.Push(running);
            GameCtrl.Push(new Recorded(log, "queued", 0.1f));
            // ExecuteImmediately runs this action even while running holds the controller; since
            // it has no coroutine, both of its entries land before Push returns.
            GameCtrl.Push(new Recorded(log, "immediate", 0f) { ExecuteImmediately = true });
            Assert.Equal(new[] { "running start", "immediate start", "immediate end" }, log);
            Assert.Equal("running", controller.RunningCoroutine);

            // The prioritized action attached with AddPrioritizedActionOnEnd runs directly after
            // running ends, ahead of queued, even though queued was pushed first.
            Assert.True(Play.Until(() => log.Count == 8));
            Assert.Equal(new[] { "running start", "immediate start", "immediate end", "running end", "prioritized start", "prioritized end",
                "queued start", "queued end" }, log.GetRange(0, 8));
        }

        [Fact]
        public void MessengerChannelsAreSeparatedByTypeArguments()
        {
            List<string> heard = new List<string>();
            Callback<int> onInt = x => heard.Add("int " + x);
            Callback<int, bool> onIntBool = (x, b) => heard.Add("int,bool " + x + " " + b);
            MessengerGlobal<int>.AddListener("TEST_CHANNEL", onInt);
            MessengerGlobal<int, bool>.AddListener("TEST_CHANNEL", onIntBool);
            try
            {
                MessengerGlobal<int>.Broadcast("TEST_CHANNEL", 1);
                MessengerGlobal<int, bool>.Broadcast("TEST_CHANNEL", 2, true);
                // A broadcast on a type combination nobody listens to is ignored in the default
                // mode; only REQUIRE_LISTENER makes it throw.
                MessengerGlobal<string>.Broadcast("TEST_CHANNEL", "nobody listens");
                Assert.Equal(new[] { "int 1", "int,bool 2 True" }, heard);
                Assert.ThrowsAny<System.Exception>(() => MessengerGlobal<string>.Broadcast("TEST_CHANNEL", "x", MessengerMode.REQUIRE_LISTENER));
            }
            finally
            {
                MessengerGlobal<int>.RemoveListener("TEST_CHANNEL", onInt);
                MessengerGlobal<int, bool>.RemoveListener("TEST_CHANNEL", onIntBool);
            }
            MessengerGlobal<int>.Broadcast("TEST_CHANNEL", 3);
            // After removal, the int broadcast reaches nobody, so the list keeps its two entries.
            Assert.Equal(2, heard.Count);
        }

        [Fact]
        public void StoppedEndlessSoundIsNotPlayedAgain()
        {
            Play.Level(new[] { false, false });
            Actions.StartSfx sfx = new Actions.StartSfx("Rocket_Flying");
            GameCtrl.Push(sfx);
            // Push runs StartSfx at once, and its Result holds the created effect object; the
            // as-cast yields null if the result has another type.
            GOE.Sfx.AudioEffect effect = (sfx.Result as Actions.StartGOEffectResult).EffectObject.GetComponent<GOE.Sfx.AudioEffect>();
            // A loop count of -1 makes the effect repeat without end, so only StopEffect can
            // silence it.
            effect.LoopCount = -1;
            AudioSource source = effect.GetComponent<AudioSource>();
            Assert.True(Play.Until(() => source.isPlaying, 1f));
            effect.StopEffect();
            // The source must stay silent for the whole second after the stop, so no further loop
            // starts.
            Assert.False(Play.Until(() => source.isPlaying, 1f));
        }

        [Fact]
        public void TurnPassesAfterTheMovesOfAPlayerAndWraps()
        {
            GameController controller = Play.Level(new[] { false, false });
            PlayersController players = controller.PlayersController;
            PlayersController.Player first = players.GetActualPlayer;
            int moves = first.ActualMovesCount;
            Assert.True(moves > 0);
            // With n moves, the first n - 1 calls keep the same player; the last call passes the
            // turn.
            for (int i = 0; i < moves - 1; i++)
            {
                players.ProcessMove(false);
                Assert.Same(first, players.GetActualPlayer);
            }
            players.ProcessMove(false);
            PlayersController.Player second = players.GetActualPlayer;
            Assert.NotSame(first, second);
            // The wait lets the turn change finish and the second player's moves be set before
            // they are counted.
            Assert.True(Play.Until(() => controller.RunningCoroutine == string.Empty && second.ActualMovesCount > 0));
            // The count is read once at the start, so spending all of the second player's moves
            // wraps the turn back to the first player.
            for (int i = second.ActualMovesCount; i > 0; i--)
            {
                players.ProcessMove(false);
            }
            Assert.Same(first, players.GetActualPlayer);
        }

        [Fact]
        public void GeneratedBoardFindsNeighboursAndShortestPath()
        {
            Play.World();
            NormalGenerator generator = null;
            // Scene 50 builds 3 rows of 4 locator objects at LevelScene.TilePosition, then adds a
            // NormalGenerator whose fields are set by name.
            EngineHost.RegisterScene(50, "Board", () =>
            {
                GameObject playground = Example.World.Obj("Board", null);
                GameObject locators = Example.World.Obj("Locators", playground);
                for (int row = 0; row < 3; row++)
                {
                    GameObject group = Example.World.Obj("Row_" + row, locators);
                    for (int column = 0; column < 4; column++)
                    {
                        Example.World.Obj("L", group, LevelScene.TilePosition(column, row));
                    }
                }
                generator = Example.World.Add<NormalGenerator>(playground, "Locators", locators, "HexagonsContainer",
                    Example.World.Obj("HexagonsContainer", playground), "PrefabForGenerate", Prefabs.NormalHexagon);
            });
            EngineHost.LoadScene(50);
            List<Hexagon> hexagons = generator.Create();
            // One hexagon per locator: 3 × 4 = 12.
            Assert.Equal(12, hexagons.Count);
            Hexagon corner = hexagons[0];
            Hexagon centre = hexagons[5];
            Hexagon far = hexagons[11];
            // The assertions take hexagons[0] as a corner with two neighbours and hexagons[5] as
            // an inner tile with six, and check that adjacency holds in both directions.
            Assert.Equal(2, corner.NeighborsHexagons.Count);
            Assert.Equal(6, centre.NeighborsHexagons.Count);
            Assert.True(centre.IsNeighbor(hexagons[4]) && hexagons[4].IsNeighbor(centre));

            List<Hexagon> others = hexagons.FindAll(x => x != corner);
            // The search runs over every tile except the start; the returned path leaves out the
            // start tile, begins at a neighbour of the corner and ends at the far tile after four
            // steps.
            List<Hexagon> path = PlayArea.GetHexagonsShortestPath(corner, far, others);
            Assert.Equal(4, path.Count);
            Assert.Same(far, path[path.Count - 1]);
            Assert.True(corner.IsNeighbor(path[0]));
            for (int i = 1; i < path.Count; i++)
            {
                Assert.True(path[i - 1].IsNeighbor(path[i]));
            }
        }
    }
}
