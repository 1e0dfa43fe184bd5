/*
 * Tests how power-ups behave in a loaded level by tapping objects and polling the game loop until
 * a condition holds or a timeout passes. They cover what each collected power-up does, how
 * targeted actions end at a timeout or under the AI, and the rules for when new power-ups appear.
 * Every test begins with Level, which builds the world and can register a scene builder that edits
 * the PowerupsManager data list or adds objects before the level loads. The other helpers read the
 * current controller and player each time they are called, so they are only valid after Level
 * returns. Moves are two taps, the character and then a tile. Most waits use Idle so that turn
 * changes and animations have settled before the next tap or check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Actions.Targeted;
using Common;
using Example;
using Playground.Hexagons;
using Units.Characters;
using Units.Collectables;
using UnityEngine;
using valdetix;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Every test builds a fresh world through Level, so no state carries over between facts except
    /// what the engine host keeps.
    /// </summary>
    public class PowerupsTests
    {
        // ---- the level scene with player 0 starting, optionally with its power-up data edited ------------------

        private static GameController Level(string[] powerups, bool[] aiPlayers = null, Action<List<Powerup.Data>> editData = null, Action editScene = null)
        {
            // Forcing the vote winner lets every setup assume player 0 acts first, and helpers
            // like Characters(0) depend on that.
            WorldOptions options = new WorldOptions { Powerups = powerups, ForcedVoteWinner = 0 };
            // By default both players are human; passing { true, false } makes player 0 the AI,
            // which the targeting theory uses.
            options.AiPlayers = aiPlayers ?? new[] { false, false };
            Play.World(options);
            // A replacement builder is registered only when an edit is asked for; otherwise the
            // level's default scene loads unchanged.
            if (editData != null || editScene != null)
            {
                // The level's inspector values, as a designer would set them in the scene.
                EngineHost.RegisterScene(Example.World.LevelSceneIndex(1), "GreenIsland_Level_ID_1", () =>
                {
                    // The edits run after the scene is built, so PowerupsManager, Config and the
                    // Playground hierarchy already exist to be found.
                    LevelScene.Build();
                    if (editData != null)
                    {
                        // The private _powerupsData list is fetched by field name and mutated in
                        // place, so the manager works from the edited entries.
                        editData(Example.World.Get<List<Powerup.Data>>(UnityEngine.Object.FindObjectOfType<PowerupsManager>(), "_powerupsData"));
                    }
                    if (editScene != null)
                    {
                        editScene();
                    }
                });
            }
            // Loading has to follow the registration, or the default builder would be used.
            EngineHost.LoadScene(Example.World.LevelSceneIndex(1));
            // Describe supplies the flow state as the failure message if the start sequence does
            // not come up.
            Assert.True(Flow.StartSequence(), Flow.Describe());
            return Flow.Controller();
        }

        /// <summary>
        /// The returned edit replaces the whole data list, so only the given types can ever appear;
        /// for example, Only(Data("Shield", 2)) leaves a single Shield entry.
        /// </summary>
        private static Action<List<Powerup.Data>> Only(params Powerup.Data[] data)
        {
            return list =>
            {
                list.Clear();
                list.AddRange(data);
            };
        }

        /// <summary>
        /// Cooldown bounds span cooldown to cooldown + 1. For example, Data("Shield", 2) gives min
        /// 2 and max 3. Each type allows at most one copy on the board, and the default counts down
        /// per move.
        /// </summary>
        private static Powerup.Data Data(string name, int cooldown, Powerup.Data.CooldownType type = Powerup.Data.CooldownType.DECREASE_PER_MOVE)
        {
            return new Powerup.Data { Name = name, Cooldown = type, GenerateCooldownMin = cooldown, GenerateCooldownMax = cooldown + 1, MaxCountOnPlayground = 1 };
        }

        private static List<Character> Characters(int playerId)
        {
            // Builds a fresh list on each call, in CharactersList order, so indexes like [0]
            // depend on that order.
            return Flow.Controller().CharactersList().FindAll(x => x.PlayerId == playerId);
        }

        private static List<Powerup> PowerupsOnBoard()
        {
            // Only power-ups attached to a tile count, so collected ones and instances not yet
            // laid are left out.
            return UnityEngine.Object.FindObjectsOfType<Powerup>().Where(x => x.ActualHexagon != null).ToList();
        }

        private static bool FreeNormal(Hexagon hexagon)
        {
            // A tile counts as usable here if it is a normal hexagon with no unit attached. Steps,
            // laying and Teleport targets all rely on this rule.
            return hexagon.Definition.HexagonType == Hexagon.HexagonType.NORMAL && hexagon.AttachedUnits.Count == 0;
        }

        private static bool Idle()
        {
            GameController controller = Flow.Controller();
            // The game counts as idle when no coroutine name is set and neither the next-player
            // animation nor the next-player action is running. Tests wait for this before the next
            // tap or check.
            return controller.RunningCoroutine == string.Empty && !controller.GameUICtrl.NextPlayerAnmInProgress && !controller.NextPlayerActionInProgress;
        }

        // A power-up laid on a tile as the level's own scene objects are (PowerupsManager.RegisterPowerup).
        private static Powerup Place(string name, Hexagon tile)
        {
            // Unity appends "(Clone)" to instantiated names, so the name is reset; Count matches
            // power-ups by their plain type name.
            GameObject go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Powerups/" + name));
            go.name = name;
            // The cast holds because callers only pass tiles that pass FreeNormal.
            Flow.Controller().GetComponent<PowerupsManager>().RegisterPowerup(go, (HexNormal)tile);
            return go.GetComponent<Powerup>();
        }

        // The player's touches: its character, then the tile next to it.
        private static void Step(Character character, Hexagon tile)
        {
            Example.World.TapObject(character.gameObject);
            Example.World.TapObject(tile.gameObject);
            // The wait needs both settled game flow and the character standing still on the new
            // tile, within 5 seconds.
            Assert.True(Play.Until(() => Idle() && character.ActualHexagon == tile && !character.IsMoving, 5f), Flow.Describe());
        }

        // A character of the actual player steps onto a power-up of that type laid next to it.
        private static Character Collect(string name)
        {
            // Characters are tried in list order, and the first one with a free neighbour
            // collects.
            foreach (Character character in Characters(GameController.ActualPlayer().Id))
            {
                Hexagon tile = character.ActualHexagon.NeighborsHexagons.FirstOrDefault(FreeNormal);
                if (tile != null)
                {
                    Place(name, tile);
                    Example.World.TapObject(character.gameObject);
                    Example.World.TapObject(tile.gameObject);
                    // Done once the character stands on the tile and no power-up is attached to it
                    // any more. This does not wait for Idle, so the effect may still be running;
                    // callers wait themselves.
                    Assert.True(Play.Until(() => character.ActualHexagon == tile && tile.AttachedUnit<Powerup>() == null, 5f), Flow.Describe());
                    return character;
                }
            }
            // Throws when every character of the actual player is boxed in, reporting the flow
            // state.
            throw new InvalidOperationException("no free tile next to the player's characters: " + Flow.Describe());
        }

        // A move of the actual player: one of its characters steps to a free tile next to it.
        private static void StepAny()
        {
            // Frozen characters are skipped, because a tap on a frozen character does not select
            // it (see the freeze test).
            foreach (Character character in Characters(GameController.ActualPlayer().Id).Where(x => !x.IsFreezed))
            {
                Hexagon tile = character.ActualHexagon.NeighborsHexagons.FirstOrDefault(FreeNormal);
                if (tile != null)
                {
                    Step(character, tile);
                    return;
                }
            }
            throw new InvalidOperationException("no free tile next to the player's characters: " + Flow.Describe());
        }

        private static int Count(string name)
        {
            // Depends on board power-ups carrying their type name as the object name.
            return PowerupsOnBoard().Count(x => x.name == name);
        }

        private static TargetedAction WaitingAction()
        {
            // Waits up to 5 seconds for the current action to be a TargetedAction that is waiting
            // for targets, then returns it.
            Assert.True(Play.Until(() => Flow.Controller().ActualAction is TargetedAction && ((TargetedAction)Flow.Controller().ActualAction).WaitingForTargets, 5f), Flow.Describe());
            return (TargetedAction)Flow.Controller().ActualAction;
        }

        // The player lets the round time run out; waits for the next player's turn to be ready.
        private static void EndTurn()
        {
            PlayersController.Player player = GameController.ActualPlayer();
            // The timeout is a full round plus 10 seconds, which covers a round started just
            // before the call and the switch animation.
            Assert.True(Play.Until(() => GameController.ActualPlayer() != player && Idle(), Config.Instance.RoundTime + 10f), Flow.Describe());
        }

        // One step of the character to the free tile nearest to the target.
        private static void Approach(Character mover, Character target)
        {
            // Picks the free neighbour with the smallest straight-line distance to the target.
            // First throws if the mover has no free neighbour.
            Step(mover, mover.ActualHexagon.NeighborsHexagons.Where(FreeNormal)
                .OrderBy(x => Vector3.Distance(x.transform.position, target.transform.position)).First());
        }

        // ---- each power-up collected by a touch -----------------------------------------------------------------

        [Fact]
        public void ShieldGuardsTheCollectorsTeamAgainstAttacksUntilItsNextTurn()
        {
            // With no edited data, only the Shield type is offered for this level.
            GameController controller = Level(new[] { "Shield" });
            // The shield lies on the free tile next to player 0's characters that is nearest to an enemy.
            Character enemy = Characters(1)[0];
            // Choosing the tile nearest the enemy gives the collector a head start towards it.
            Hexagon tile = Characters(0).SelectMany(x => x.ActualHexagon.NeighborsHexagons).Where(FreeNormal)
                .OrderBy(x => Vector3.Distance(x.transform.position, enemy.transform.position)).First();
            // Any of player 0's characters next to the chosen tile can collect it.
            Character collector = Characters(0).First(x => x.ActualHexagon.IsNeighbor(tile));
            Place("Shield", tile);
            Step(collector, tile);
            // The shield goes to every character of the collector's team, not just the collector.
            Assert.All(Characters(0), x => Assert.True(x.HasShield));
            Assert.All(Characters(1), x => Assert.False(x.HasShield));
            // The collecting step cost one move like any other step, leaving two.
            Assert.Equal(2, controller.PlayersController.GetActualPlayer.ActualMovesCount);

            // The collector walks towards the enemy, which then closes in and attacks it.
            while (GameController.ActualPlayer().Id == 0 && !collector.ActualHexagon.IsNeighbor(enemy.ActualHexagon))
            {
                Approach(collector, enemy);
            }
            // If the collector got next to the enemy with moves left, the rest of the turn is
            // waited out.
            if (GameController.ActualPlayer().Id == 0)
            {
                EndTurn();
            }
            // The shield is still up during the enemy's turn.
            Assert.All(Characters(0), x => Assert.True(x.HasShield));
            // The enemy keeps at least one move in hand for the attack.
            while (!collector.ActualHexagon.IsNeighbor(enemy.ActualHexagon) && GameController.ActualPlayer().ActualMovesCount > 1)
            {
                Approach(enemy, collector);
            }
            Hexagon enemyTile = enemy.ActualHexagon;
            Hexagon collectorTile = collector.ActualHexagon;
            int moves = GameController.ActualPlayer().ActualMovesCount;
            Example.World.TapObject(enemy.gameObject);
            // Selecting the enemy highlights the collector's tile, so the attack is offered.
            Assert.True(collectorTile.Selectable.IsSelected, Flow.Describe());
            Example.World.TapObject(collector.gameObject);
            // Waits until the flow is idle and the enemy's animation has settled after the
            // attempted attack.
            Assert.True(Play.Until(() => Idle() && enemy.IsInIdle(), 5f), Flow.Describe());
            // Neither character moved and the collector was not docked, so the shield blocked the
            // attack.
            Assert.Same(enemyTile, enemy.ActualHexagon);
            Assert.Same(collectorTile, collector.ActualHexagon);
            Assert.False(collector.IsDocked);
            // A blocked attack does not use up a move.
            Assert.Equal(moves, GameController.ActualPlayer().ActualMovesCount);

            // When player 1's turn ends and player 0's next turn starts, the shield is gone.
            EndTurn();
            Assert.All(Characters(0), x => Assert.False(x.HasShield));
        }

        [Fact]
        public void ShieldedEnemiesCannotBeFrozenDockedOrTwisted()
        {
            GameController controller = Level(new[] { "Shield", "FreezeEnemy", "DockEnemy", "ShuffleEnemies" });
            // Player 1 collects the shield, so the enemies of player 0 are the shielded side.
            EndTurn();
            Collect("Shield");
            // Back on player 0's turn, player 1's shield still holds.
            EndTurn();
            Dictionary<Character, Hexagon> enemies = Characters(1).ToDictionary(x => x, x => x.ActualHexagon);
            Assert.All(enemies.Keys, x => Assert.True(x.HasShield));
            // Player 0 collects each enemy-targeting power-up in turn and waits for the flow to
            // settle after each.
            foreach (string name in new[] { "FreezeEnemy", "DockEnemy", "ShuffleEnemies" })
            {
                Collect(name);
                Assert.True(Play.Until(Idle, 5f), name + ": " + Flow.Describe());
                // No twister sequence starts, because no enemy can be thrown.
                Assert.False(controller.TwisterSequenceInProgress);
            }
            // Every enemy is still on its starting tile, and none is frozen or docked.
            Assert.All(enemies, x => Assert.Same(x.Value, x.Key.ActualHexagon));
            Assert.All(enemies.Keys, x => Assert.False(x.IsFreezed || x.IsDocked));
        }

        [Fact]
        public void FreezeEnemyFreezesTheTouchedEnemyUntilItsTurnEnds()
        {
            GameController controller = Level(new[] { "FreezeEnemy" });
            Collect("FreezeEnemy");
            TargetedAction action = WaitingAction();
            List<Character> enemies = Characters(1);
            // The set of offered targets equals player 1's characters exactly. Both sides are
            // sorted by instance ID so order does not matter.
            Assert.Equal(enemies.OrderBy(x => x.GetInstanceID()), action.AvailableTargets.Cast<Character>().OrderBy(x => x.GetInstanceID()));
            Assert.All(enemies, x => Assert.True(x.GetIsTargeted()));

            Character target = enemies[0];
            Example.World.TapObject(target.gameObject);
            Assert.True(Play.Until(Idle, 5f), Flow.Describe());
            Assert.True(target.IsFreezed);
            // A frozen character's animator is stopped at speed 0.
            Assert.Equal(0f, target.UnitAnimator.speed);
            Assert.False(enemies[1].IsFreezed);
            Assert.All(enemies, x => Assert.False(x.GetIsTargeted()));
            // Choosing the target did not cost a move on top of the collecting step.
            Assert.Equal(2, controller.PlayersController.GetActualPlayer.ActualMovesCount);

            // In player 1's turn the frozen character cannot be selected and no tiles light up for
            // it.
            EndTurn();
            Assert.True(target.IsFreezed);
            Example.World.TapObject(target.gameObject);
            Assert.False(target.Selectable.IsSelected);
            Assert.Empty(controller.Playground.GetHighlightedHexagons());

            // The freeze ends once player 1's own turn ends, and the animator goes back to speed
            // 1.
            EndTurn();
            Assert.False(target.IsFreezed);
            Assert.Equal(1f, target.UnitAnimator.speed);
        }

        [Fact]
        public void DockEnemySendsTheTouchedEnemyBackToItsDock()
        {
            Level(new[] { "DockEnemy" });
            Collect("DockEnemy");
            TargetedAction action = WaitingAction();
            Character target = Characters(1)[0];
            Assert.Contains(target, action.AvailableTargets);
            Example.World.TapObject(target.gameObject);
            // A rocket object shows up within 2 seconds of the tap.
            Assert.True(Play.Until(() => UnityEngine.Object.FindObjectOfType<GOE.Rocket>() != null, 2f), "no rocket flies");
            // The target has to finish running back from the castle and stand on its own dock
            // hexagon.
            Assert.True(Play.Until(() => Idle() && !target.RunningFromCastle && target.ActualHexagon == target.DockHexagon, 10f), Flow.Describe());
            Assert.True(target.IsDocked);
        }

        [Fact]
        public void ShuffleEnemiesThrowsEachEnemyOnAFreeTileWithTheTimerPausedAndTouchBlocked()
        {
            GameController controller = Level(new[] { "ShuffleEnemies" });
            Dictionary<Character, Hexagon> before = Characters(1).ToDictionary(x => x, x => x.ActualHexagon);
            Character collector = Collect("ShuffleEnemies");
            // Collecting starts the twister sequence within 2 seconds.
            Assert.True(Play.Until(() => controller.TwisterSequenceInProgress, 2f), Flow.Describe());
            float remaining = controller.RemainingTime();
            Flow.Wait(1f);
            // The round timer holds still for the whole second waited during the twister.
            Assert.Equal(remaining, controller.RemainingTime());
            Example.World.TapObject(collector.gameObject);
            // A tap during the twister does not select the collector.
            Assert.False(collector.Selectable.IsSelected);

            // Waits until the twister ends, the flow is idle and every thrown enemy has stopped
            // moving.
            Assert.True(Play.Until(() => Idle() && !controller.TwisterSequenceInProgress && before.Keys.All(x => !x.IsMoving), 10f), Flow.Describe());
            foreach (KeyValuePair<Character, Hexagon> pair in before)
            {
                Hexagon tile = pair.Key.ActualHexagon;
                // Each enemy lands on a different tile from its start, a normal tile where it is
                // the only unit.
                Assert.NotSame(pair.Value, tile);
                Assert.Equal(Hexagon.HexagonType.NORMAL, tile.Definition.HexagonType);
                Assert.Single(tile.AttachedUnits);
                // Only x and z are compared, to 2 decimals, so the enemy must sit centred over its
                // tile.
                Assert.Equal(tile.transform.position.x, pair.Key.transform.position.x, 2);
                Assert.Equal(tile.transform.position.z, pair.Key.transform.position.z, 2);
            }
            // The timer runs again once the twister is over.
            Assert.True(controller.RemainingTime() < remaining);
        }

        [Fact]
        public void TeleportMarksEveryEmptyNormalTileAndJumpsToTheTouchedOne()
        {
            GameController controller = Level(new[] { "Teleport" });
            Character collector = Collect("Teleport");
            TargetedAction action = WaitingAction();
            // Every free normal tile on the board is offered, compared by name. The jump has no
            // range limit.
            List<Hexagon> empty = controller.Playground.HexagonScripts.FindAll(FreeNormal);
            Assert.Equal(empty.OrderBy(x => x.name), action.AvailableTargets.Cast<Hexagon>().OrderBy(x => x.name));
            Assert.All(empty, x => Assert.True(x.GetIsTargeted()));

            // The tile farthest from the collector shows that distance does not matter.
            Hexagon far = empty.OrderByDescending(x => Vector3.Distance(x.transform.position, collector.transform.position)).First();
            Example.World.TapObject(far.gameObject);
            Assert.True(Play.Until(() => Idle() && !collector.IsMoving, 5f), Flow.Describe());
            Assert.Same(far, collector.ActualHexagon);
            Assert.All(empty, x => Assert.False(x.GetIsTargeted()));
            // The jump does not cost a move on top of the collecting step.
            Assert.Equal(2, controller.PlayersController.GetActualPlayer.ActualMovesCount);
        }

        [Fact]
        public void RotateArrowsTurnsEveryAwakeArrowTileBySixtyDegreeStepsAndPutsItToSleep()
        {
            GameController controller = Level(new[] { "RotateArrows" });
            // The level must contain arrow tiles for this test to mean anything.
            List<HexArrows> arrows = GameController.HexArrowsScripts();
            Assert.NotEmpty(arrows);
            Dictionary<HexArrows, float> yaw = arrows.ToDictionary(x => x, x => x.transform.eulerAngles.y);
            Collect("RotateArrows");
            Assert.True(Play.Until(() => Idle() && arrows.All(x => !x.IsRotating), 10f), Flow.Describe());
            // The yaw change is brought into 0 to 360 and counted in sixty-degree steps. For
            // example, yaw going from 350 to 110 gives (110 − 350) % 360 = −240, plus 360 gives
            // 120, which divided by 60 is 2 steps.
            List<float> sixties = arrows.Select(x => ((x.transform.eulerAngles.y - yaw[x]) % 360f + 360f) % 360f / 60f).ToList();
            // Each tile turned a whole number of steps, within one decimal place.
            Assert.All(sixties, x => Assert.Equal(Math.Round(x), x, 1));
            // At least one tile ended up turned, not back at a full circle.
            Assert.Contains(sixties, x => Math.Round(x) % 6 != 0);
            Assert.Equal(2, controller.PlayersController.GetActualPlayer.ActualMovesCount);

            EndTurn();
            // After the turn ends, every arrow tile is asleep.
            Assert.All(arrows, x => Assert.True(x.IsSleeping));
        }

        [Fact]
        public void MechanismsStartedAtTheTimeoutWaitForTheHammerOfRotateArrows()
        {
            Playground.Mechanisms.RotatorMechanism rotator = null;
            // A cooldown of 99 keeps the generator from laying another RotateArrows during the
            // test; the scene edit adds the rotator.
            Level(new[] { "RotateArrows" }, editData: Only(Data("RotateArrows", 99)), editScene: () => rotator = Rotator());
            Character character = Characters(0).First(x => x.ActualHexagon.NeighborsHexagons.Any(FreeNormal));
            Hexagon tile = character.ActualHexagon.NeighborsHexagons.First(FreeNormal);
            Place("RotateArrows", tile);
            // The step onto the power-up comes in the round's last second: the time runs out while the hammer swings.
            Assert.True(Play.Until(() => Flow.Controller().RemainingTime() < 1f, 40f));
            Example.World.TapObject(character.gameObject);
            Example.World.TapObject(tile.gameObject);
            bool hammered = false;
            bool rotated = false;
            bool overlapped = false;
            // Each poll records whether the hammer or the rotator has run, and whether both ran at
            // the same poll. The wait ends once both have run and both have stopped.
            Assert.True(Play.Until(() =>
            {
                hammered |= character.ThorHammerInProgress;
                rotated |= rotator.InProgress;
                overlapped |= rotator.InProgress && character.ThorHammerInProgress;
                return hammered && rotated && !character.ThorHammerInProgress && !rotator.InProgress;
            }, 15f), Flow.Describe());
            // The rotator never ran while the hammer was still in progress.
            Assert.False(overlapped);
        }

        [Fact]
        public void TurnOfAPlayerWhoseCharactersAreAllFrozenIsSkippedAfterTwoSeconds()
        {
            Level(new[] { "FreezeEnemy" });
            // Player 0 freezes each enemy with its own collected FreezeEnemy, using one move per
            // collect.
            foreach (Character enemy in Characters(1))
            {
                Collect("FreezeEnemy");
                WaitingAction();
                Example.World.TapObject(enemy.gameObject);
                Assert.True(Play.Until(() => Idle() && enemy.IsFreezed, 5f), Flow.Describe());
            }
            // The next step uses player 0's last move and hands the turn to player 1.
            StepAny();
            Assert.Equal(1, GameController.ActualPlayer().Id);
            float start = Time.time;
            Assert.True(Play.Until(() => GameController.ActualPlayer().Id == 0, 5f), Flow.Describe());
            // Player 1's frozen turn is skipped and control returns to player 0 after about two
            // seconds, between 1.9 and 2.5.
            Assert.InRange(Time.time - start, 1.9f, 2.5f);
            Assert.True(Play.Until(Idle, 5f), Flow.Describe());
            // Skipping the turn also clears the freeze.
            Assert.All(Characters(1), x => Assert.False(x.IsFreezed));
        }

        // ---- targeted actions: the round's timeout and the AI ---------------------------------------------------

        [Fact]
        public void TargetedActionWaitingForItsTargetIsCancelledAtTheTimeout()
        {
            Level(new[] { "FreezeEnemy" });
            Collect("FreezeEnemy");
            TargetedAction action = WaitingAction();
            Assert.All(Characters(1), x => Assert.True(x.GetIsTargeted()));
            // Letting the round run out ends the action without a target. Highlights are cleared
            // and nobody is frozen.
            EndTurn();
            Assert.Equal(GameCtrl.GCAction.ProgressState.END, action.Progress);
            Assert.All(Characters(1), x => Assert.False(x.GetIsTargeted() || x.IsFreezed));
        }

        [Theory]
        [InlineData("FreezeEnemy")]
        [InlineData("DockEnemy")]
        [InlineData("Teleport")]
        public void AIPicksTheTargetOfATargetedPowerupItCollected(string name)
        {
            Level(new[] { name }, new[] { true, false });
            foreach (Character character in Characters(0))
            {
                // The free tiles are listed before any power-up is laid, so each free neighbour of
                // player 0's characters gets one.
                foreach (Hexagon tile in character.ActualHexagon.NeighborsHexagons.Where(FreeNormal).ToList())
                {
                    Place(name, tile);
                }
            }
            TargetedAction action = null;
            Assert.True(Play.Until(() =>
            {
                // The first targeted action seen is kept, because ActualAction moves on once it
                // finishes.
                action = action ?? Flow.Controller().ActualAction as TargetedAction;
                // The wait also stops if player 0's turn passes. In that case the assertions below
                // fail if no targeted action was seen.
                return (action != null && action.Progress == GameCtrl.GCAction.ProgressState.END) || GameController.ActualPlayer().Id != 0;
            }, 20f), Flow.Describe());
            Assert.NotNull(action);
            // The AI picks exactly one target, and it is one of those offered.
            Assert.Single(action.Targets);
            Assert.Contains(action.Targets[0], action.AvailableTargets);
        }

        // ---- appearing: cooldowns, counts, the generator switch, shuffling, mechanisms ------------------------

        [Fact]
        public void CooldownsCountMovesOrPlayerChangesAndPowerupsAppearOnFreeNormalTilesOffSpawnPoints()
        {
            // Shield counts down per move from 2, and Teleport counts down per player change from
            // 1.
            Level(new[] { "Shield" }, editData: Only(Data("Shield", 2), Data("Teleport", 1, Powerup.Data.CooldownType.DECREASE_PER_PLAYER_CHANGE)));
            Flow.Wait(0.5f);
            Assert.Empty(PowerupsOnBoard());
            // One move is not enough for either type.
            StepAny();
            Flow.Wait(0.5f);
            Assert.Empty(PowerupsOnBoard());
            // After the second move the shield appears, and Teleport still waits for a player
            // change.
            StepAny();
            Flow.Wait(0.5f);
            Assert.Equal(1, Count("Shield"));
            Assert.Equal(0, Count("Teleport"));
            // Player 0 has three moves per turn, so this third move passes the turn to player 1.
            StepAny();
            Assert.Equal(1, GameController.ActualPlayer().Id);
            Flow.Wait(0.5f);
            Assert.Equal(1, Count("Shield"));
            // One player change brings the Teleport.
            Assert.Equal(1, Count("Teleport"));
            foreach (Powerup powerup in PowerupsOnBoard())
            {
                Assert.Equal(Hexagon.HexagonType.NORMAL, powerup.ActualHexagon.Definition.HexagonType);
                Assert.False(powerup.ActualHexagon.Definition.IsSpawnPoint);
                // Each power-up is the only unit on its normal, non-spawn tile.
                Assert.Equal(new Units.Unit[] { powerup }, powerup.ActualHexagon.AttachedUnits);
            }
        }

        [Fact]
        public void CountsOnTheBoardAndPerGameLimitTheAppearing()
        {
            Powerup.Data onePerGame = Data("Teleport", 1);
            // Teleport could have three on the board at once, but the per-game limit allows one in
            // total.
            onePerGame.MaxCountOnPlayground = 3;
            onePerGame.MaxCountPerGame = 1;
            Level(new[] { "Shield" }, editData: Only(Data("Shield", 1), onePerGame));
            for (int i = 0; i < 6; i++)
            {
                StepAny();
                Flow.Wait(0.5f);
                // After each of the six moves, neither type goes over one copy.
                Assert.True(Count("Shield") <= 1 && Count("Teleport") <= 1, Flow.Describe());
            }
            Assert.Equal(1, Count("Shield"));
            Assert.Equal(1, Count("Teleport"));
        }

        [Fact]
        public void CollectingRestartsTheCooldownOfThatType()
        {
            Level(new[] { "Shield" }, editData: Only(Data("Shield", 2)));
            // Two steps of one character wherever the start's shuffle put it: a free tile, then the shield laid next to that
            // one before the first step (laying it restarts the cooldown too), so the cooldown is 1 when it is collected.
            var path = Characters(0).SelectMany(c => c.ActualHexagon.NeighborsHexagons.Where(FreeNormal)
                .SelectMany(a => a.NeighborsHexagons.Where(FreeNormal).Select(b => new { Collector = c, First = a, Tile = b }))).First();
            // The shield is laid on the second tile of the path before the first step.
            Place("Shield", path.Tile);
            Step(path.Collector, path.First);
            Step(path.Collector, path.Tile);
            Flow.Wait(0.5f);
            // Right after collecting, no new shield appears.
            Assert.Empty(PowerupsOnBoard());
            // One more move is enough for the shield to appear again.
            StepAny();
            Flow.Wait(0.5f);
            Assert.Equal(1, Count("Shield"));
        }

        [Fact]
        public void NothingAppearsWhileTheGeneratorIsOff()
        {
            Level(new[] { "Shield" }, editData: Only(Data("Shield", 1)),
                editScene: () => Example.World.Set(UnityEngine.Object.FindObjectOfType<Config>(), "_powerupsGeneratorEnabled", false));
            // With cooldown 1, four moves would otherwise produce a shield.
            for (int i = 0; i < 4; i++)
            {
                StepAny();
            }
            Flow.Wait(0.5f);
            Assert.Empty(PowerupsOnBoard());
        }

        [Fact]
        public void PowerupWithAShuffleFrequencyMovesToAnotherFreeTile()
        {
            Powerup.Data shuffled = Data("Shield", 1);
            // A shuffle frequency of 2 makes the power-up move to a new tile every second move
            // after it appears.
            shuffled.ShuffleFrequency = 2;
            Level(new[] { "Shield" }, editData: Only(shuffled));
            StepAny();
            Flow.Wait(0.5f);
            // Exactly one shield is on the board after the first move.
            Powerup powerup = PowerupsOnBoard().Single();
            Hexagon first = powerup.ActualHexagon;
            StepAny();
            // The move after it appeared leaves it in place.
            Assert.Same(first, powerup.ActualHexagon);
            StepAny();
            // The second move after it appeared moves it within 3 seconds.
            Assert.True(Play.Until(() => Idle() && powerup.ActualHexagon != first, 3f), Flow.Describe());
            Assert.Equal(Hexagon.HexagonType.NORMAL, powerup.ActualHexagon.Definition.HexagonType);
            Assert.False(powerup.ActualHexagon.Definition.IsSpawnPoint);
            Assert.Single(powerup.ActualHexagon.AttachedUnits);
            // The old tile is left empty and the new one holds only the power-up.
            Assert.Empty(first.AttachedUnits);
        }

        // A rotator turning a tile pair after every move.
        private static Playground.Mechanisms.RotatorMechanism Rotator()
        {
            // The rotator object is created under the level's Playground/Mechanisms object.
            GameObject go = Example.World.Obj("Rotator", GameObject.Find("Playground/Mechanisms"));
            Hexagon pivot = GameObject.Find("Playground/HexagonsContainer/Hex_0_-2").GetComponent<Hexagon>();
            Hexagon target = GameObject.Find("Playground/HexagonsContainer/Hex_1_-2").GetComponent<Hexagon>();
            // The private _pivot and _targets fields are set to the two tiles found by name, with
            // the target wrapped in a list.
            return Example.World.Add<Playground.Mechanisms.RotatorMechanism>(go, "_pivot", pivot, "_targets", Example.World.ListOf(target));
        }

        [Fact]
        public void CreationWaitsWhileAMechanismMoves()
        {
            Playground.Mechanisms.RotatorMechanism rotator = null;
            Level(new[] { "Shield" }, editData: Only(Data("Shield", 1)), editScene: () => rotator = Rotator());
            // Uses the first character of player 0 with a free neighbour, and steps it there.
            Character character = Characters(0).First(x => x.ActualHexagon.NeighborsHexagons.Any(FreeNormal));
            Example.World.TapObject(character.gameObject);
            Example.World.TapObject(character.ActualHexagon.NeighborsHexagons.First(FreeNormal).gameObject);
            bool rotated = false;
            // Records whether the rotator ever ran while waiting up to 3 seconds for a power-up to
            // appear.
            Assert.True(Play.Until(() =>
            {
                rotated |= rotator.InProgress;
                return PowerupsOnBoard().Count > 0;
            }, 3f), Flow.Describe());
            // The rotator ran after the move, and by the time the power-up appeared it had
            // finished.
            Assert.True(rotated);
            Assert.False(rotator.InProgress);
        }
    }
}
