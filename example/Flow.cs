// The user's side of a session, driven frame by frame: wait for screens, tap what a player would tap, and report
// where the game stands when a wait runs out.
using System;
using System.Text;
using Common;
using UI;
using UI.MainMenu;
using UI.Result;
using UnityEngine;

namespace Example
{
    public static class Flow
    {
        public static GameLog Log { get; set; }

        // Steps until the condition holds (observing the game for the log); false when the frames run out.
        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            int frames = (int)(maxSeconds / EngineHost.DeltaTime);
            for (int i = 0; i < frames; i++)
            {
                if (Log != null)
                {
                    Log.Observe();
                }
                if (condition())
                {
                    return true;
                }
                EngineHost.Step();
            }
            return condition();
        }

        public static void Wait(float seconds)
        {
            RunUntil(() => false, seconds);
        }

        public static GameController Controller()
        {
            GameObject go = GameObject.Find("GameController");
            return go != null ? go.GetComponent<GameController>() : null;
        }

        // Scene 0 to the main menu, until its clouds have opened.
        public static bool SplashToMenu()
        {
            EngineHost.LoadScene(0);
            return RunUntil(() => Application.loadedLevel == World.MenuScene, 10f) && RunUntil(MenuReady, 10f);
        }

        public static bool MenuReady()
        {
            GameObject go = GameObject.Find("UI/Canvas/MainMenuPanel/MainMenu");
            return go != null && World.Get<MainMenu.State>(go.GetComponent<MainMenu>(), "_state") == MainMenu.State.CLOUDS_OPENED;
        }

        // In the menu: tap the playground page, then the level's button, and wait for the level scene.
        public static bool StartLevelFromMenu(int levelId)
        {
            World.Note("host: tap on the Green Island page");
            if (!World.Press("UI/Canvas/MainMenuPanel/ScrollView/Content/Page_0/Content/MainButton"))
            {
                return false;
            }
            Wait(0.5f);
            World.Note("host: tap on the button of level " + levelId);
            if (!World.Press("LevelButton_ID_" + levelId))
            {
                return false;
            }
            return RunUntil(() => Application.loadedLevel == World.LevelSceneIndex(levelId), 10f);
        }

        // Loads a level scene directly (as tests do), without the splash and the menu.
        public static bool LoadLevel(int levelId)
        {
            EngineHost.LoadScene(World.LevelSceneIndex(levelId));
            return Application.loadedLevel == World.LevelSceneIndex(levelId);
        }

        // The game's start sequence; the draw of the starting player waits for a tap, which the host gives as soon as
        // the draw accepts it.
        public static bool StartSequence()
        {
            bool tapped = false;
            return RunUntil(() =>
            {
                GameController controller = Controller();
                if (controller == null)
                {
                    return false;
                }
                VotePlayerUICtrl vote = controller.GameUICtrl.VotePlayerCtrl;
                if (!tapped && vote != null && vote.gameObject.activeInHierarchy && vote.WaitingForInput && EngineHost.FrameCount % 10 == 0)
                {
                    World.Press(vote.GetComponent<UnityEngine.UI.Button>());
                    if (!vote.WaitingForInput)
                    {
                        tapped = true;
                        World.Note("host: tap on the starting-player draw");
                    }
                }
                return controller.IsReady && controller.State == (int)GameController.ControllerState.GAME_IN_PROGRESS;
            }, 60f);
        }

        public static bool GameFinished()
        {
            GameController controller = Controller();
            return controller != null && controller.State == (int)GameController.ControllerState.GAME_FINISHED;
        }

        // The player whose health bar is empty (the winner), or -1.
        public static int EmptyHealthBarPlayer()
        {
            GameController controller = Controller();
            if (controller == null)
            {
                return -1;
            }
            foreach (HealthBar bar in controller.GameUICtrl.HealthBars)
            {
                if (World.Get<int>(bar, "_actualCount") == 0 && bar.gameObject.activeSelf)
                {
                    return bar.PlayerId;
                }
            }
            return -1;
        }

        public static ResultCtrl Result()
        {
            GameObject go = GameObject.Find("UI/Canvas/GameUI/Result");
            return go != null ? go.GetComponent<ResultCtrl>() : null;
        }

        // After the end: the result screen shows, then its main-menu button is tapped.
        public static bool ResultToMenu()
        {
            if (!RunUntil(() => Result() != null, 10f))
            {
                return false;
            }
            Wait(4f);
            World.Note("host: tap on the result screen's main menu button");
            if (!World.Press("UI/Canvas/GameUI/Result/MainMenuButton"))
            {
                return false;
            }
            return RunUntil(() => Application.loadedLevel == World.MenuScene, 20f) && RunUntil(MenuReady, 10f);
        }

        // Where the game stands: for reports when a wait runs out.
        public static string Describe()
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine("frame " + EngineHost.FrameCount + ", time " + Time.time.ToString("0.0") + " s, scene " + Application.loadedLevelName);
            GameController controller = Controller();
            if (controller != null)
            {
                text.AppendLine("controller: state " + controller.State + ", ready " + controller.IsReady + ", running action '" + controller.RunningCoroutine
                    + "', actual action " + (controller.ActualAction != null ? controller.ActualAction.GetType().Name : "-"));
                if (controller.PlayersController != null && controller.PlayersController.GetActualPlayer != null)
                {
                    PlayersController.Player player = controller.PlayersController.GetActualPlayer;
                    AI.AIPlayer ai = controller.GetComponent<AI.AIPlayer>();
                    text.AppendLine("actual player " + player.Id + " (AI " + player.IsAI + ", moves left " + player.ActualMovesCount + "), AI in progress "
                        + (ai != null && ai.InProgress));
                }
                foreach (Units.Characters.Character character in UnityEngine.Object.FindObjectsOfType<Units.Characters.Character>())
                {
                    text.AppendLine("  " + character.name + " player " + character.PlayerId + " on " + GameLog.TileName(character.ActualHexagon)
                        + " moving " + character.IsMoving + " idle " + character.IsInIdle() + " bomb " + character.HasBomb);
                }
            }
            foreach (Exception e in EngineHost.Exceptions)
            {
                text.AppendLine("exception: " + e.GetType().Name + ": " + e.Message);
            }
            return text.ToString();
        }
    }
}
