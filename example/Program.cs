// The program's start: registers the world and plays a session as a user would, splash, main menu, level 1 with
// both players AI until one wins, the result screen and back to the main menu. Exit code 0 when a player won.
using System;
using Common;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            World.Register(new WorldOptions());
            GameLog log = new GameLog(Console.WriteLine);
            Flow.Log = log;
            try
            {
                if (!Step("splash to main menu", Flow.SplashToMenu())
                    || !Step("level 1 from the menu", Flow.StartLevelFromMenu(1))
                    || !Step("start sequence", Flow.StartSequence())
                    || !Step("the game", Flow.RunUntil(Flow.GameFinished, 90f * 60f)))
                {
                    return 1;
                }
                if (!Step("result screen to main menu", Flow.ResultToMenu()))
                {
                    return 1;
                }
                int coins = valdetix.Sys.Singleton<AppStoreKit>.Instance.GetActualCoinsCount();
                Console.WriteLine(string.Format("winner: player {0} after {1} turns; castle hits: player 0 {2}, player 1 {3}; coins: {4}", log.Winner,
                    log.Turns, log.Scores.FindAll(id => id == 0).Count, log.Scores.FindAll(id => id == 1).Count, coins));
                return log.Winner >= 0 ? 0 : 1;
            }
            finally
            {
                log.Detach();
                Flow.Log = null;
            }
        }

        private static bool Step(string name, bool done)
        {
            if (!done)
            {
                Console.WriteLine("stalled in: " + name);
                Console.WriteLine(Flow.Describe());
            }
            return done;
        }
    }
}
