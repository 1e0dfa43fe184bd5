// Stand-in for the Unity engine's Application (and RuntimePlatform): level loading through EngineHost, URLs, platform.
namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public static class Application
    {
        // The stand-in answers like the Android phone player the game ships to.
        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.Android; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static int loadedLevel
        {
            get { return EngineHost.loadedLevel; }
        }

        public static string loadedLevelName
        {
            get { return EngineHost.loadedLevelName; }
        }

        // Loads at the end of the current frame.
        public static void LoadLevel(int index)
        {
            EngineHost.pendingLevel = index;
        }

        public static void OpenURL(string url)
        {
            EngineHost.OpenedUrls.Add(url);
            System.Console.WriteLine("OpenURL: " + url);
        }
    }
}
