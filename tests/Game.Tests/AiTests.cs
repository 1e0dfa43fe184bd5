using System;
using System.Collections.Generic;
using Common;
using Example;
using Playground.Hexagons;
using Units.Characters;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    // The AI's choices (AI/AIPlayer.cs) in small islands of the level scene: the AI plays player 0 through its simulated
    // touches; where player 1 must stand somewhere first, the test plays player 1 with taps. Island rows (top = player 1's
    // side, columns -2..2): S spawn point, D detonator, 0/1 bomb of that player, X barrier, N plain tile.
    public class AiTests : IDisposable
    {
        private readonly ITestOutputHelper _output;

        public AiTests(ITestOutputHelper output)
        {
            _output = output;
        }

        public void Dispose()
        {
            if (Flow.Log != null)
            {
                Flow.Log.Detach();
                Flow.Log = null;
            }
        }

        [Fact]
        public void FiresFromItsDetonatorOnceItCarriesItsBomb()
        {
            // Player 0's spawn point lies beside its bomb and its detonator.
            Level(0, null,
                "XXXXX",
                "XXXXX",
                "1XXXX",
                "XXXXX",
                "XXXXX",
                "X0DXX",
                "XSXXX");
            List<int> scores = new List<int>();
            Callback<int> onScored = scores.Add;
            MessengerGlobal<int>.AddListener("INGAME_PLAYER_SCORED", onScored);
            try
            {
                Character carrier = null;
                Assert.True(Play.Until(() => (carrier = Array.Find(Characters(0), x => x.HasBomb)) != null, 20f), Flow.Describe());
                Assert.Same(Tile(-1, -2), carrier.ActualHexagon);
                Assert.True(Play.Until(() => scores.Count > 0, 30f), Flow.Describe());
                Assert.Equal(new[] { 0 }, scores);
                Assert.False(carrier.HasBomb);
            }
            finally
            {
                MessengerGlobal<int>.RemoveListener("INGAME_PLAYER_SCORED", onScored);
            }
        }

        [Fact]
        public void TakesItsOwnBombBeforeAttackingThoughAnEnemyBombLiesFirst()
        {
            // Beside player 0's spawn point (0,0): an enemy bomb (first in the island's order), an enemy that player 1
            // (taps) brings there, and player 0's own bomb.
            Level(1, null,
                "XXXSN",
                "XXXXX",
                "X1SXX",
                "XXS0X",
                "XXXXX",
                "XXXXX",
                "0XXXX");
            Character[] enemies = Characters(1);
            Walk(enemies[0], Tile(0, 1));
            Walk(enemies[1], Tile(1, 3), Tile(2, 3));
            Character taker = null;
            Assert.True(Play.Until(() => (taker = Array.Find(Characters(0), x => x.HasBomb)) != null || enemies[0].IsDocked, 20f), Flow.Describe());
            Assert.NotNull(taker);
            Assert.Same(Tile(1, 0), taker.ActualHexagon);
            Assert.False(enemies[0].IsDocked);
        }

        [Fact]
        public void AttacksAnEnemyCarrierInReach()
        {
            // Player 1 (taps) carries its bomb onto player 0's spawn point, which player 0's docked characters reach.
            Level(1, null,
                "XXXXX",
                "XXXXX",
                "X1SXX",
                "XSXXX",
                "XXXXX",
                "XXXXX",
                "0XXXX");
            Character enemy = Characters(1)[0];
            Walk(enemy, Tile(0, 1), Tile(-1, 1), Tile(-1, 0));
            Assert.True(enemy.HasBomb && enemy.ActualHexagon == Tile(-1, 0), Flow.Describe());
            Assert.True(Play.Until(() => !enemy.HasBomb && enemy.IsDocked, 20f), Flow.Describe());
            Assert.True(Play.Until(() => Array.Exists(Characters(0), x => x.ActualHexagon == Tile(-1, 0)), 5f), Flow.Describe());
        }

        [Fact]
        public void FreezesTheEnemyCarrierWithAFreezePowerup()
        {
            // The only free plain tile (for the power-up) lies beside player 0's spawn point; player 1 (taps) takes its
            // bomb far away.
            Level(1, new[] { "FreezeEnemy" },
                "XXXXX",
                "XXXXX",
                "X1SSX",
                "XXXXX",
                "XSNXX",
                "XXXXX",
                "0XXXX");
            Character enemy = Characters(1)[0];
            Walk(enemy, Tile(0, 1), Tile(-1, 1));
            Walk(Characters(1)[1], Tile(1, 1));
            Assert.True(enemy.HasBomb, Flow.Describe());
            Assert.True(Play.Until(() => enemy.IsFreezed, 30f), Flow.Describe());
            Assert.False(Characters(1)[1].IsFreezed);
        }

        [Fact]
        public void NeverGoesBackToATileOfItsLastTwoMoves()
        {
            // Player 0's bomb lies beyond the barriers, below the ring of six tiles round a barrier where its spawn point is.
            // Going round from the spawn point, the tile nearest to the bomb is, on the next two tiles, the one just left: the
            // AI must go on the other way. (No dead end: where both ways are its last two tiles, the code's one re-pick goes back.)
            Level(0, null,
                "XXXXX",
                "1XXXX",
                "XNNXX",
                "XNXNX",
                "XNSXX",
                "XXXXX",
                "XXXX0");
            Dictionary<Character, List<Hexagon>> tiles = new Dictionary<Character, List<Hexagon>>();
            foreach (Character character in Characters(0))
            {
                tiles[character] = new List<Hexagon> { character.ActualHexagon };
            }
            int moves = 0;
            Assert.False(Play.Until(() =>
            {
                foreach (KeyValuePair<Character, List<Hexagon>> pair in tiles)
                {
                    List<Hexagon> stood = pair.Value;
                    if (pair.Key.ActualHexagon != stood[stood.Count - 1])
                    {
                        stood.Add(pair.Key.ActualHexagon);
                        moves++;
                        int k = stood.Count - 1;
                        if ((k >= 2 && stood[k] == stood[k - 2]) || (k >= 3 && stood[k] == stood[k - 3]))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }, 70f), Flow.Describe());
            Assert.True(moves >= 4, Flow.Describe());
        }

        // ---- set-up -------------------------------------------------------------------------------------------

        // Level 1 on the given island; player 0 is the AI, player 1 is played by taps; `starter` wins the draw.
        private void Level(int starter, string[] powerups, params string[] island)
        {
            WorldOptions options = new WorldOptions { Island = island, ShuffleCharactersOnStart = false, ForcedVoteWinner = starter, Powerups = powerups ?? new string[0] };
            Play.Level(new[] { true, false }, 1, options);
            // The game's moves go to the test's output, for reading a failure.
            Flow.Log = new GameLog(_output.WriteLine);
        }

        private static Character[] Characters(int player)
        {
            List<Character> characters = new List<Character>(UnityEngine.Object.FindObjectsOfType<Character>());
            characters.RemoveAll(x => x.PlayerId != player);
            characters.Sort((a, b) => a.GetInstanceID().CompareTo(b.GetInstanceID()));
            return characters.ToArray();
        }

        private static Hexagon Tile(int column, int row)
        {
            return GameObject.Find("Hex_" + column + "_" + row).GetComponent<Hexagon>();
        }

        // The human player's moves: tap the character, then each tile, one move after the other.
        private static void Walk(Character character, params Hexagon[] tiles)
        {
            GameController controller = Flow.Controller();
            foreach (Hexagon tile in tiles)
            {
                Assert.True(Play.Until(() => controller.RunningCoroutine == string.Empty && !character.IsMoving && character.IsInIdle(), 10f), Flow.Describe());
                World.TapObject(character.gameObject, 0.55f);
                Assert.True(character.Selectable.IsSelected, Flow.Describe());
                World.TapObject(tile.gameObject);
                Assert.True(Play.Until(() => character.ActualHexagon == tile && controller.RunningCoroutine == string.Empty && !character.IsMoving, 10f),
                    Flow.Describe());
            }
        }
    }
}
