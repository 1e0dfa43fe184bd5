using System;
using System.IO;
using Common;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    // Starts the example's world for a test: its own PlayerPrefs file, the host log silent.
    public static class Play
    {
        public static string NewPrefsPath()
        {
            return Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N") + ".prefs");
        }

        public static void World(WorldOptions options = null)
        {
            // A level left other than through the game's RestartScene keeps its statics: clear them as that action does.
            GameController controller = Flow.Controller();
            if (controller != null)
            {
                controller.Reset();
            }
            options = options ?? new WorldOptions();
            options.PrefsPath = options.PrefsPath ?? NewPrefsPath();
            options.HostLog = null;
            Example.World.Register(options);
        }

        // The level scene from its build index, through the start sequence, ready for the first move.
        public static GameController Level(bool[] aiPlayers, int levelId = 1, WorldOptions options = null)
        {
            options = options ?? new WorldOptions();
            options.AiPlayers = aiPlayers;
            World(options);
            EngineHost.LoadScene(Example.World.LevelSceneIndex(levelId));
            Assert.True(Flow.StartSequence(), Flow.Describe());
            return Flow.Controller();
        }

        public static bool Until(Func<bool> condition, float seconds = 10f)
        {
            return Flow.RunUntil(condition, seconds);
        }
    }
}
