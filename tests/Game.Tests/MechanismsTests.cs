/*
 * Plays a level scene with two human players and checks that portals, the rotator and lift
 * mechanisms and the castle bridges move tiles and units correctly and keep the board's neighbour
 * links right. Tests snapshot tile positions with Places, trigger a move by simulated taps,
 * ProcessMove or a time-up action, wait until the controller has no running coroutine or queued
 * action, then compare positions on the ground plane. AssertNeighboursMatchPlaces is the shared
 * invariant after any tile movement: each tile's neighbour list equals the tiles one unit away.
 * Private fields of mechanisms, bridges and Config are read and set through World.Get and
 * World.Set, so those field names are part of the tests.
 */
using System.Collections.Generic;
using Common;
using Example;
using Playground;
using Playground.Hexagons;
using Playground.Mechanisms;
using Units.Characters;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Portals, the rotating and lifting mechanisms and the castle bridges of the level scene.
    public class MechanismsTests
    {
        private static Vector3 Flat(Vector3 v)
        {
            // Drops the height so lifted or carried tiles compare by board position only.
            return new Vector3(v.x, 0f, v.z);
        }

        private static void AssertAt(Vector3 expected, Vector3 actual)
        {
            // Ground-plane positions within 0.01 count as the same place.
            Assert.True(Vector3.Distance(Flat(expected), Flat(actual)) < 0.01f, "expected " + expected + ", was " + actual);
        }

        private static List<Hexagon> Portals(GameController controller)
        {
            // Every tile whose definition is of type PORTAL, in board order.
            return controller.Playground.HexagonScripts.FindAll(x => x.Definition.HexagonType == Hexagon.HexagonType.PORTAL);
        }

        // A character of the player on turn, put on a free normal tile next to the given tile (the test's starting position).
        private static Character NextTo(GameController controller, Hexagon hexagon)
        {
            int player = controller.PlayersController.GetActualPlayer.Id;
            // The first character of the player on turn; the second argument of MoveToHexagon
            // places it at once.
            Character character = controller.CharactersList().Find(x => x.PlayerId == player);
            // The first neighbour that is a normal tile with no unit on it.
            Hexagon tile = hexagon.NeighborsHexagons.Find(x => x.Definition.HexagonType == Hexagon.HexagonType.NORMAL && x.AttachedUnits.Count == 0);
            character.MoveToHexagon(tile, true);
            return character;
        }

        // The character moves by touch (tap on it, tap on the tile) and the game settles: every queued action done.
        private static void MoveByTouch(GameController controller, Character character, Hexagon tile)
        {
            // The first tap selects the character; the target tile must then show as selected
            // (reachable) before the second tap.
            World.TapObject(character.gameObject);
            Assert.True(tile.Selectable.IsSelected, Flow.Describe());
            World.TapObject(tile.gameObject);
            // Settled means the character stopped, the controller's running coroutine name is
            // empty and no action is pending.
            Assert.True(Play.Until(() => !character.IsMoving && controller.RunningCoroutine == string.Empty && controller.ActualAction == null, 10f),
                Flow.Describe());
        }

        // The turn ends as when its time runs out; the next player's turn is ready once every action is done.
        private static void TimeUp(GameController controller)
        {
            PlayersController.Player before = controller.PlayersController.GetActualPlayer;
            // Pushes the players controller's move action with TimeIsUp set, the same action a
            // timeout produces.
            valdetix.GameCtrl.Push(new Actions.PlayersCtrlProcessMove { TimeIsUp = true });
            // Waits until another player is on turn and every action, including mechanism moves
            // and shuffles, has finished.
            Assert.True(Play.Until(() => controller.PlayersController.GetActualPlayer != before && controller.RunningCoroutine == string.Empty
                && controller.ActualAction == null, 10f), Flow.Describe());
        }

        // Every tile of the board lists as neighbours exactly the tiles one step from where it now stands.
        private static void AssertNeighboursMatchPlaces(GameController controller)
        {
            List<Hexagon> board = controller.Playground.HexagonScripts;
            foreach (Hexagon a in board)
            {
                foreach (Hexagon b in board)
                {
                    float distance = Vector3.Distance(Flat(a.transform.position), Flat(b.transform.position));
                    // Each pair, a tile with itself included: neighbours are exactly the other
                    // tiles between 0.9 and 1.1 apart, the spacing of adjacent tiles.
                    Assert.True(a.IsNeighbor(b) == (a != b && distance > 0.9f && distance < 1.1f), a.name + " and " + b.name + " at " + distance);
                }
            }
        }

        private static Dictionary<Hexagon, Vector3> Places(GameController controller)
        {
            Dictionary<Hexagon, Vector3> places = new Dictionary<Hexagon, Vector3>();
            foreach (Hexagon hexagon in controller.Playground.HexagonScripts)
            {
                // World positions keyed by tile, taken before an action to compare with
                // afterwards.
                places[hexagon] = hexagon.transform.position;
            }
            return places;
        }

        [Fact]
        public void CharacterTouchedOntoAPortalComesOutAtTheOtherWhichSwapsWithAFreeTile()
        {
            // Two false flags give two human players, so no AI moves during the test.
            GameController controller = Play.Level(new[] { false, false });
            List<Hexagon> portals = Portals(controller);
            Assert.Equal(2, portals.Count);
            Hexagon entry = portals[0];
            Hexagon exit = portals[1];
            Character character = NextTo(controller, entry);
            Dictionary<Hexagon, Vector3> places = Places(controller);
            Dictionary<Hexagon, HexagonDefinition> definitions = new Dictionary<Hexagon, HexagonDefinition>();
            foreach (Hexagon hexagon in places.Keys)
            {
                // Copies only the spawn flag and owner into new objects, so the later swap of
                // these fields is compared with their values from before.
                definitions[hexagon] = new HexagonDefinition { IsSpawnPoint = hexagon.Definition.IsSpawnPoint, PlayerId = hexagon.Definition.PlayerId };
            }
            PlayersController.Player player = controller.PlayersController.GetActualPlayer;
            // The portal trip costs one move and leaves the same player on turn.
            int moves = player.ActualMovesCount;

            MoveByTouch(controller, character, entry);

            // The character stands at the exit portal's place, now on the normal tile that took that place.
            Hexagon swapped = character.ActualHexagon;
            Assert.Equal(Hexagon.HexagonType.NORMAL, swapped.Definition.HexagonType);
            AssertAt(places[exit], swapped.transform.position);
            AssertAt(places[exit], character.transform.position);
            // AssertAt ignores height, so this checks separately that the character came down onto
            // the board.
            Assert.True(character.transform.position.y < 1f);
            // The exit portal went to that tile's place and took its spawn flag and owner; the entry portal stays.
            AssertAt(places[swapped], exit.transform.position);
            Assert.Equal(definitions[swapped].IsSpawnPoint, exit.Definition.IsSpawnPoint);
            Assert.Equal(definitions[swapped].PlayerId, exit.Definition.PlayerId);
            Assert.Equal(definitions[exit].IsSpawnPoint, swapped.Definition.IsSpawnPoint);
            Assert.Equal(definitions[exit].PlayerId, swapped.Definition.PlayerId);
            // The entry portal stays where it was and keeps no unit on it.
            AssertAt(places[entry], entry.transform.position);
            Assert.Equal(0, entry.AttachedUnits.Count);
            Assert.Same(player, controller.PlayersController.GetActualPlayer);
            Assert.Equal(moves - 1, player.ActualMovesCount);
            AssertNeighboursMatchPlaces(controller);
        }

        // A portal reacts on release: with no character selected a tap selects it and the next tap deselects it.
        [Fact]
        public void PortalIsSelectedByATapAndDeselectedByTheNext()
        {
            GameController controller = Play.Level(new[] { false, false });
            Hexagon portal = Portals(controller)[0];
            // With no character selected, a tap on the portal selects it as it would any tile.
            World.TapObject(portal.gameObject);
            Assert.True(portal.Selectable.IsSelected, Flow.Describe());
            World.TapObject(portal.gameObject);
            Assert.False(portal.Selectable.IsSelected, Flow.Describe());
        }

        [Fact]
        public void BothUsedPortalsSwapAfterATripOnlyWhenConfigured()
        {
            GameController controller = Play.Level(new[] { false, false });
            // Turns on the shared Config instance's flag through reflection, before the trip.
            World.Set(Config.Instance, "_shuffleBothUsedPortalsAfterUse", true);
            List<Hexagon> portals = Portals(controller);
            Hexagon entry = portals[0];
            Character character = NextTo(controller, entry);
            Dictionary<Hexagon, Vector3> places = Places(controller);

            MoveByTouch(controller, character, entry);

            AssertAt(places[portals[1]], character.transform.position);
            // With the flag on, the entry portal also leaves its place, and a normal tile takes
            // that place.
            Assert.True(Vector3.Distance(places[entry], entry.transform.position) > 0.5f);
            Assert.Equal(Hexagon.HexagonType.NORMAL, controller.Playground.HexagonScripts.Find(x => x != entry
                && Vector3.Distance(x.transform.position, places[entry]) < 0.01f).Definition.HexagonType);
            AssertNeighboursMatchPlaces(controller);
        }

        [Fact]
        public void PortalsShuffleAtTheStartAndOnAPlayerChangeOnlyWhenConfigured()
        {
            GameController controller = Play.Level(new[] { false, false });
            List<Hexagon> portals = Portals(controller);
            // The scene put them at the middle row's columns -1 and 1.
            foreach (Hexagon portal in portals)
            {
                // The scene placed the portals at columns -1 and 1 of the middle row; the start
                // shuffle moved each more than half a tile away.
                Assert.True(Vector3.Distance(portal.transform.localPosition, LevelScene.TilePosition(portal.name == "Hex_-1_0" ? -1 : 1, 0)) > 0.5f);
            }

            Dictionary<Hexagon, Vector3> places = Places(controller);
            // With the flag at its scene value, a player change moves every portal again.
            TimeUp(controller);
            Assert.All(portals, x => Assert.True(Vector3.Distance(places[x], x.transform.position) > 0.5f, x.name));
            AssertNeighboursMatchPlaces(controller);

            // With the flag off, the next player change leaves every portal where it was.
            World.Set(Config.Instance, "_shufflePortalsOnPlayerChange", false);
            places = Places(controller);
            TimeUp(controller);
            Assert.All(portals, x => AssertAt(places[x], x.transform.position));
        }

        [Fact]
        public void RotatorTurnCarriesTheUnitThatMovedOntoItsRingAndRelinksNeighbours()
        {
            // Mechanisms = true adds the rotator and lift to level 1.
            GameController controller = Play.Level(new[] { false, false }, 1, new WorldOptions { Mechanisms = true });
            RotatorMechanism rotator = controller.Playground.Mechanisms<RotatorMechanism>()[0];
            Hexagon pivot = World.Get<Hexagon>(rotator, "_pivot");
            // The ring is the rotator's private list of tiles that turn around the pivot.
            List<Hexagon> ring = World.Get<List<Hexagon>>(rotator, "_targets");
            Hexagon target = ring.Find(x => x.Definition.HexagonType == Hexagon.HexagonType.NORMAL && x.AttachedUnits.Count == 0);
            // The detonator on the ring carries the catapult checked at the end.
            HexDetonator detonator = (HexDetonator)ring.Find(x => x is HexDetonator);
            Character character = NextTo(controller, target);
            Vector3 centre = pivot.transform.position;
            Dictionary<Hexagon, Vector3> places = Places(controller);
            // Copied so the neighbour list before the turn can be compared with the one after.
            List<Hexagon> before = new List<Hexagon>(target.NeighborsHexagons);
            // The portals' shuffles at the start left the ring around its pivot.
            Assert.All(ring, x => Assert.InRange(Vector3.Distance(centre, x.transform.position), 0.99f, 1.01f));

            World.TapObject(character.gameObject);
            World.TapObject(target.gameObject);
            // Moving onto a ring tile starts the rotator; the turn timer is paused while it turns.
            Assert.True(Play.Until(() => rotator.InProgress, 5f), Flow.Describe());
            Assert.Equal(Timer.State.PAUSED, controller.GetComponent<Timer>().TimerState);
            Assert.True(Play.Until(() => !rotator.InProgress && controller.RunningCoroutine == string.Empty, 5f), Flow.Describe());

            // The ring turned one step around the pivot, the character riding on its tile.
            foreach (Hexagon hexagon in ring)
            {
                // Each ring tile's new place is its old one turned 60° about the vertical through
                // the pivot; an offset (1, 0, 0) from the centre becomes (0.5, 0, -0.866), still 1
                // away.
                AssertAt(centre + Quaternion.AngleAxis(60f, Vector3.up) * (places[hexagon] - centre), hexagon.transform.position);
            }
            AssertAt(centre, pivot.transform.position);
            Assert.Same(target, character.ActualHexagon);
            AssertAt(target.transform.position, character.transform.position);
            // Turning changes which tiles touch the target, so its neighbour list has to be
            // rebuilt.
            Assert.NotEqual(before, target.NeighborsHexagons);
            AssertNeighboursMatchPlaces(controller);
            // The carried catapult still aims at the castle it fires at.
            Transform catapult = detonator.transform.Find("VisualContainer/Catapult");
            Vector3 toCastle = World.Get<Castle>(detonator, "_castle").transform.position - catapult.position;
            // The catapult turned with its tile, yet still faces its castle to within 1°.
            Assert.True(Vector3.Angle(catapult.forward, toCastle) < 1f);
            // The timer runs again once the turn has ended.
            Assert.Equal(Timer.State.RUNNING, controller.GetComponent<Timer>().TimerState);
        }

        [Fact]
        public void LiftLegCarriesItsTileAndUnitToTheTargetOnAPlayerChange()
        {
            GameController controller = Play.Level(new[] { false, false }, 1, new WorldOptions { Mechanisms = true });
            LiftMechanism lift = controller.Playground.Mechanisms<LiftMechanism>()[0];
            // The lift's tile, its starting container and its first target tile, all read from
            // private fields.
            Hexagon tile = World.Get<Hexagon>(lift, "_liftHexagon");
            Vector3 start = World.Get<MoveToContainer>(lift, "_pivot").transform.position;
            Vector3 target = World.Get<List<Hexagon>>(lift, "_targets")[0].transform.position;
            Character character = NextTo(controller, tile);
            AssertAt(start, tile.transform.position);

            // A move that keeps the player does not start a lift that waits for a player change.
            MoveByTouch(controller, character, tile);
            // A move that keeps the same player on turn leaves the lift at its start.
            AssertAt(start, tile.transform.position);

            // The player change starts the lift, which carries its tile and the character on it to
            // the first target.
            TimeUp(controller);
            AssertAt(target, tile.transform.position);
            Assert.Same(tile, character.ActualHexagon);
            AssertAt(target, character.transform.position);
            // After the ride the tile is back under HexagonsContainer rather than left under the
            // lift's container.
            Assert.Same(controller.Playground.gameObject.transform.Find("HexagonsContainer"), tile.transform.parent);
            AssertNeighboursMatchPlaces(controller);
        }

        [Fact]
        public void RotatorSkipsItsFrozenActivationsAndTheLiftReturnsToItsStartAfterItsLastTarget()
        {
            GameController controller = Play.Level(new[] { false, false }, 1, new WorldOptions { Mechanisms = true });
            RotatorMechanism rotator = controller.Playground.Mechanisms<RotatorMechanism>()[0];
            LiftMechanism lift = controller.Playground.Mechanisms<LiftMechanism>()[0];
            Hexagon ringTile = World.Get<List<Hexagon>>(rotator, "_targets")[0];
            Hexagon liftTile = World.Get<Hexagon>(lift, "_liftHexagon");
            Vector3 start = liftTile.transform.position;
            Vector3 target = World.Get<List<Hexagon>>(lift, "_targets")[0].transform.position;
            // The rotator as a scene with one frozen activation between turns has it after Awake.
            World.Set(rotator, "_movementFreeze", 1);
            World.Set(rotator, "_actualMovementFreeze", 1);
            // Places holds the ring tile's position before and after each of three moves, four
            // entries in all.
            List<Vector3> places = new List<Vector3> { ringTile.transform.position };
            PlayersController.Player first = controller.PlayersController.GetActualPlayer;
            for (int move = 0; move < 3; move++)
            {
                // false means the move did not come from a timeout.
                controller.PlayersController.ProcessMove(false);
                Assert.True(Play.Until(() => controller.RunningCoroutine == string.Empty && controller.ActualAction == null), Flow.Describe());
                places.Add(ringTile.transform.position);
            }

            // Frozen, turned, frozen again; the third move changed the player, so the lift went to its target.
            AssertAt(places[0], places[1]);
            Assert.True(Vector3.Distance(places[1], places[2]) > 0.5f);
            AssertAt(places[2], places[3]);
            Assert.NotSame(first, controller.PlayersController.GetActualPlayer);
            AssertAt(target, liftTile.transform.position);
            // The next player change, after the lift's last target, takes the tile back to its
            // start.
            TimeUp(controller);
            AssertAt(start, liftTile.transform.position);
            AssertNeighboursMatchPlaces(controller);
        }

        [Fact]
        public void StartOpensTheBridgesAndWaitsForThemWhileAnIceBridgeStartsOpen()
        {
            Play.World();
            // Loaded directly, not through Play.Level, so the level's start can be stepped frame
            // by frame.
            EngineHost.LoadScene(World.LevelSceneIndex(1));
            GameController controller = Flow.Controller();
            List<CastleBridge> bridges = World.Get<List<CastleBridge>>(controller, "_castleBridges");
            // The second castle stands on ice (scene data, read when the bridge starts).
            World.Set(bridges[1], "_islandType", PlayArea.IslandType.ICE);
            int opened = Animator.StringToHash("Base Layer.Opened");
            List<int> heard = new List<int>();
            // Collects the player ids of every OPEN_CASTLE_BRIDGE broadcast; the global listener
            // is removed in finally.
            Callback<int> onOpen = x => heard.Add(x);
            MessengerGlobal<int>.AddListener("OPEN_CASTLE_BRIDGE", onOpen);
            try
            {
                EngineHost.Step();
                EngineHost.Step();
                // Two steps in, the ice bridge is already in its Opened state.
                Assert.Equal(opened, bridges[1].GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).nameHash);
                Assert.True(Play.Until(() => heard.Count > 0, 10f), Flow.Describe());
                // Exactly one broadcast was heard, carrying -1.
                Assert.Equal(new[] { -1 }, heard);
                Assert.True(bridges[0].InProgress);
                // Only the first bridge is still opening; the ice bridge has nothing to wait for.
                Assert.False(bridges[1].InProgress);
                int frames = 0;
                Assert.True(Play.Until(() =>
                {
                    frames++;
                    bool running = controller.CharactersList().Exists(x => x.RunningFromCastle);
                    // Checked every frame: a character running from a castle while the first
                    // bridge still opens fails at once.
                    Assert.False(running && bridges[0].InProgress, "a character runs out while the bridge opens");
                    return running;
                }, 10f), Flow.Describe());
                // The characters ran out only once the opening had ended (0.6 s), with the slam's dust.
                Assert.True(frames * EngineHost.DeltaTime > 0.5f, frames + " frames");
                Assert.Equal(opened, bridges[0].GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).nameHash);
                // The dust from the bridge's slam is an instantiated clone, found by its "(Clone)"
                // name.
                Assert.NotNull(GameObject.Find("BridgeDust(Clone)"));
            }
            finally
            {
                MessengerGlobal<int>.RemoveListener("OPEN_CASTLE_BRIDGE", onOpen);
            }
        }

        [Fact]
        public void BridgeOpenedBetweenFramesSlamsWhenTheOpeningEnds()
        {
            Play.World();
            EngineHost.LoadScene(World.LevelSceneIndex(1));
            // One step so the controller and bridges have started before the broadcast.
            EngineHost.Step();
            CastleBridge bridge = World.Get<List<CastleBridge>>(Flow.Controller(), "_castleBridges")[0];

            // The animator takes the trigger only in the next frame's animation step.
            MessengerGlobal<int>.Broadcast("OPEN_CASTLE_BRIDGE", bridge.PlayerId);
            EngineHost.Step();
            Assert.True(bridge.InProgress);
            // One step later the bridge is opening but has not slammed, so there is no dust yet.
            Assert.Null(GameObject.Find("BridgeDust(Clone)"));
            int frames = 0;
            Assert.True(Play.Until(() =>
            {
                frames++;
                return !bridge.InProgress;
            }, 2f));
            // The opening ran over 0.5 s before InProgress cleared, and the slam's dust appears
            // only then.
            Assert.True(frames * EngineHost.DeltaTime > 0.5f, frames + " frames");
            Assert.NotNull(GameObject.Find("BridgeDust(Clone)"));
        }
    }
}
