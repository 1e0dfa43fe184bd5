/*
 * Tests the end-of-level result screen for a human win, an AI win, the next-level skip, the
 * one-time playgrounds notice and the share reward. Every test starts a level through Play.Level,
 * which gives it a new PlayerPrefs file, so prefs such as COINS read as 0 until the game writes
 * them. Wins come from HumanWin, which drives player 0 by taps and uses Settled to wait for a
 * quiet board before each move. The tests share PlayerPrefs, the loaded scene and static game and
 * share state, so they depend on the assembly turning off parallel test runs.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using Example;
using Playground.Hexagons;
using Prime31;
using UI;
using UI.Result;
using Units.Characters;
using Units.Collectables;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ResultTests
    {
        [Fact]
        public void HumanWinFinishesTheLevelPaysTheWinCoinsAndGoesToTheMenu()
        {
            ResultCtrl result = HumanWin(1);
            Assert.Equal(1, PlayerPrefs.GetInt("FINISHED_LEVEL_1"));
            // COINS can be compared with the reward itself because the prefs file is new, so the
            // balance before the win was 0.
            Assert.Equal(Config.Instance.ResultCoinsReward, PlayerPrefs.GetInt("COINS"));
            Assert.True(Child(result, "Facebook").activeSelf);
            Assert.True(Child(result, "NextLevelButton").activeSelf);
            // The winner's model holds the purse until its notification bone reaches scale 2; the counter then shows the
            // reward. No ad is available, so the video offer stays hidden.
            Assert.NotNull(result.transform.Find("ModelLocator/Knight/Root/HIPS/spine/chest/shoulders_R/arm_R/forearm_R/hand_loc_R/Purse(Clone)"));
            // The polled condition reads the private _coinsBag field, which becomes null once the
            // purse is gone, and compares the counter with the reward as text.
            Assert.True(Play.Until(() => World.Get<GameObject>(result, "_coinsBag") == null && CoinsText(result) == "" + Config.Instance.ResultCoinsReward, 10f));
            Assert.False(Child(result, "Video").activeSelf);

            Assert.True(World.Press(Child(result, "MainMenuButton").GetComponent<Button>()));
            // Application.loadedLevel is a build index, so it is compared with the menu's index
            // rather than with a scene name.
            Assert.True(Play.Until(() => Application.loadedLevel == World.MenuScene, 10f), Flow.Describe());
        }

        [Fact]
        public void AiWinShowsTheLoseLayoutWithoutCoinsOrFinishedLevelAndPlaysAgain()
        {
            // Player 0 is a human who lets its turns time out; the AI plays player 1.
            Play.Level(new[] { false, true }, 1, new WorldOptions { BombsPerPlayer = 1, ForcedVoteWinner = 0, Powerups = new string[0], RoundTime = 8 });
            // Player 0 never moves, so every one of its turns runs until it times out, and the AI
            // may need many rounds to win; hence the long limit.
            Assert.True(Play.Until(Flow.GameFinished, 600f), Flow.Describe());
            ResultCtrl result = Flow.Result();
            Assert.NotNull(result);
            // The checks below assert that nothing was paid or saved, so the result screen gets
            // time to do anything it would do before they run.
            Flow.Wait(3f);
            Assert.Equal(0, PlayerPrefs.GetInt("FINISHED_LEVEL_1"));
            Assert.Equal(0, PlayerPrefs.GetInt("COINS"));
            Assert.False(Child(result, "NextLevelButton").activeSelf);
            Assert.False(Child(result, "Facebook").activeSelf);
            Assert.False(Child(result, "Video").activeSelf);
            // The winner is shown with player 1's character, holding the AI's weapon taken from the board.
            Assert.Equal("Sword", Child(result, "ModelLocator/Knight/Root/HIPS/spine/chest/shoulders_R/arm_R/forearm_R/hand_loc_R").transform.GetChild(0).name);

            // The old controller lets the wait tell the reloaded level's controller apart from the
            // finished game's controller, which may still be reachable until the reload.
            GameController old = Flow.Controller();
            Assert.True(World.Press(Child(result, "RestartButton").GetComponent<Button>()));
            Assert.True(Play.Until(() => Flow.Controller() != null && Flow.Controller() != old, 10f), Flow.Describe());
            // Restart reloads the same level scene and does not go to another level.
            Assert.Equal(World.LevelSceneIndex(1), Application.loadedLevel);
            Assert.True(Flow.StartSequence(), Flow.Describe());
        }

        [Fact]
        public void NextLevelSkipsALevelWhosePlaygroundIsNotBought()
        {
            ResultCtrl result = HumanWin(1);
            // The scene's level list as a store build would have it: level 2 on a playground sold in the store.
            GameObject.Find("LevelsInfo").GetComponent<LevelsList>().InfoList.Find(x => x.LevelId == 2).PlaygroundProductId = "Playground_GreenIsland_3";
            Assert.True(World.Press(Child(result, "NextLevelButton").GetComponent<Button>()));
            // The wait accepts any scene other than level 1 so that a wrong destination fails on
            // the next asserts and not as a timeout.
            Assert.True(Play.Until(() => Application.loadedLevel != World.LevelSceneIndex(1), 10f), Flow.Describe());
            // Level 2's playground was not bought in the new prefs, so the next level becomes 3
            // instead of 2.
            Assert.Equal(World.LevelSceneIndex(3), Application.loadedLevel);
            Assert.Equal("GreenIsland_Level_ID_3", Application.loadedLevelName);
        }

        [Fact]
        public void WinOfLevelSixShowsThePlaygroundsUnlockedNoticeOnce()
        {
            ResultCtrl result = HumanWin(6);
            PlaygroundsUnlocked notice = Child(result, "PlaygroundsUnlocked").GetComponent<PlaygroundsUnlocked>();
            Assert.Equal(PlaygroundsUnlocked.UnlockType.FIRST_FROZEN_LAKE_SINGLEPLAYER, notice.UnlockPlaygroundType);
            // A button pressed before the notice was seen shows it instead of leaving.
            Assert.True(World.Press(Child(result, "MainMenuButton").GetComponent<Button>()));
            // The one-second wait gives the button time to leave if it were going to; the scene
            // check then proves it stayed.
            Flow.Wait(1f);
            Assert.True(notice.gameObject.activeSelf);
            Assert.Equal(World.LevelSceneIndex(6), Application.loadedLevel);
            // Showing the notice stores its once-only flag, so it does not come back.
            Assert.Equal(1, PlayerPrefs.GetInt("PLAYGROUNDS_UNLOCKED_MESSAGE_SHOWED_FIRST_FROZEN_LAKE_SINGLEPLAYER"));
            Assert.Equal(4, PlayerPrefs.GetInt("MAIN_MENU_ACTUAL_RECORD_ID"));

            Assert.True(World.Press(Child(notice, "CloseButton").GetComponent<Button>()));
            // With the notice closed and its flag set, a second press of the same button now
            // leaves for the menu.
            Assert.True(Play.Until(() => !notice.gameObject.activeSelf, 2f));
            Assert.True(World.Press(Child(result, "MainMenuButton").GetComponent<Button>()));
            Assert.True(Play.Until(() => Application.loadedLevel == World.MenuScene, 10f), Flow.Describe());
        }

        [Fact]
        public void FacebookShareLogsInSharesAndPaysItsRewardOnce()
        {
            // This runs before the level starts so that the logged-out check and the single-dialog
            // count below see only this test's session.
            FacebookTestSession.Clear();
            ResultCtrl result = HumanWin(1);
            // The balance after the win reward is the base, so the share reward is checked as an
            // exact increase.
            int coins = PlayerPrefs.GetInt("COINS");
            Button share = Child(result, "Facebook/FacebookButton").GetComponent<Button>();

            Assert.False(FacebookAndroid.isSessionValid());
            Assert.True(World.Press(share));
            Assert.True(FacebookAndroid.isSessionValid());
            Dictionary<string, object> dialog = Assert.Single(FacebookAndroid.ShownDialogs);
            // The link, the picture and the description are checked by pattern and by construction
            // from the dialog's own name, not against fixed text.
            Assert.Matches(@"^http://www\.gamestudio\.example/games/[a-z0-9-]+$", (string)dialog["link"]);
            string name = (string)dialog["name"];
            Assert.NotEmpty(name);
            Assert.Matches(@"^http://www\.gamestudio\.example/Projects/\w+/HomePage/Resources/Wallpaper_(1?[0-9])_small\.png$", (string)dialog["picture"]);
            Assert.Equal("", dialog["caption"]);
            Assert.Equal("Let`s play " + name + "!", dialog["description"]);
            Assert.Equal(coins + Config.Instance.FBCoinsReward, PlayerPrefs.GetInt("COINS"));

            // The offer is gone; leaving for the customization screen and back does not bring it (or its reward) back.
            Assert.False(World.Press(share));
            Assert.True(World.Press(Child(result, "CollectionButton").GetComponent<Button>()));
            Flow.Wait(0.5f);
            Assert.False(result.gameObject.activeSelf);
            Assert.True(World.Press(GameObject.Find("UI/Canvas/GameUI/Customization/CloseButton").GetComponent<Button>()));
            Flow.Wait(0.5f);
            Assert.True(result.gameObject.activeSelf);
            Assert.False(World.Press(share));
            // One dialog and one reward after the round trip show the offer was not restored.
            Assert.Single(FacebookAndroid.ShownDialogs);
            Assert.Equal(coins + Config.Instance.FBCoinsReward, PlayerPrefs.GetInt("COINS"));
        }

        // A level of two human players played to player 0's win by touches: each turn player 0 taps the character nearest
        // to its bomb (or the one carrying it) and then the reachable tile nearest to the bomb (or its own detonator, which
        // fires); player 1 lets its turns time out. Returns the result screen once it is up.
        internal static ResultCtrl HumanWin(int levelId)
        {
            // These are the AI test's options with both players human, so player 1 also only times
            // out.
            GameController controller = Play.Level(new[] { false, false }, levelId,
                new WorldOptions { BombsPerPlayer = 1, ForcedVoteWinner = 0, Powerups = new string[0], RoundTime = 8 });
            // visited holds tiles already stepped on; they are sorted last so the walker cannot
            // swing between two tiles when the direct way is blocked.
            HashSet<Hexagon> visited = new HashSet<Hexagon>();
            // The 40-pass cap includes passes spent waiting out player 1's turn, because continue
            // still increments turn.
            for (int turn = 0; turn < 40 && !Flow.GameFinished(); turn++)
            {
                Assert.True(Play.Until(() => Flow.GameFinished() || Settled(controller), 30f), Flow.Describe());
                if (Flow.GameFinished())
                {
                    break;
                }
                if (GameController.ActualPlayer().Id != 0)
                {
                    Assert.True(Play.Until(() => GameController.ActualPlayer().Id == 0, 20f), Flow.Describe());
                    continue;
                }
                List<Character> mine = controller.CharactersList().FindAll(x => x.PlayerId == 0);
                // A character carrying the bomb walks to player 0's detonator; otherwise the goal
                // becomes the bomb's tile and the walker is player 0's character nearest to it.
                Character walker = mine.Find(x => x.HasBomb);
                Hexagon goal = controller.Playground.HexagonScripts.First(x => x is HexDetonator && x.Definition.PlayerId == 0);
                if (walker == null)
                {
                    goal = GameObject.Find("GObjects/Bombs").GetComponentsInChildren<Bomb>().First(x => x.PlayerId == 0).ActualHexagon;
                    walker = mine.OrderBy(x => Vector3.Distance(x.transform.position, goal.transform.position)).First();
                }
                // When the walker is already selected it is tapped once more first, so the next
                // tap selects it and its reachable tiles are highlighted before they are read.
                if (walker.Selectable.IsSelected)
                {
                    World.TapObject(walker.gameObject);
                }
                World.TapObject(walker.gameObject);
                List<Hexagon> reachable = controller.Playground.GetHighlightedHexagons();
                // The goal is taken when it can be reached. Otherwise unvisited tiles come first,
                // then the nearest to the goal: an unvisited tile 3 units away beats a visited one
                // 1 unit away.
                Hexagon step = reachable.Contains(goal) ? goal : reachable.OrderBy(x => visited.Contains(x) ? 1 : 0)
                    .ThenBy(x => Vector3.Distance(x.transform.position, goal.transform.position)).First();
                visited.Add(step);
                World.TapObject(step.gameObject);
            }
            // Reaching this line with the game still running means the 40 passes ran out.
            Assert.True(Flow.GameFinished(), Flow.Describe());
            Assert.True(Play.Until(() => Flow.Result() != null, 5f), Flow.Describe());
            // The half-second wait lets the result screen finish opening before tests read its
            // children.
            Flow.Wait(0.5f);
            return Flow.Result();
        }

        private static bool Settled(GameController controller)
        {
            // All conditions must hold: the controller is ready, the coroutine name is empty,
            // there is no catapult sequence, touches are enabled, the next-player animation is
            // over and every character is idle and not moving.
            return controller.IsReady && controller.RunningCoroutine == string.Empty && !controller.CatapultSequenceInProgress && !controller.ObjectsTouchDisabled
                && !controller.GameUICtrl.NextPlayerAnmInProgress && controller.CharactersList().TrueForAll(c => !c.IsMoving && c.IsInIdle());
        }

        private static GameObject Child(Component parent, string path)
        {
            Transform child = parent.transform.Find(path);
            // A missing child fails with its path in the message instead of a
            // NullReferenceException on the next line.
            Assert.True(child != null, "no " + path);
            return child.gameObject;
        }

        private static string CoinsText(ResultCtrl result)
        {
            return Child(result, "CoinsCounter").GetComponent<Text>().text;
        }
    }
}
