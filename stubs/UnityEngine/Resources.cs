// Stand-in for the Unity engine's Resources and AsyncOperation: assets registered by the host via EngineHost.RegisterResource.
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone
        {
            get { return true; }
        }

        public float progress
        {
            get { return 1f; }
        }
    }

    public static class Resources
    {
        public static Object Load(string path)
        {
            Object asset;
            if (path != null && EngineHost.resources.TryGetValue(path, out asset) && asset != null)
            {
                return asset;
            }
            return null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path) as T;
        }

        /// <summary>
        /// Unloads nothing and hands back an operation already done, while Unity frees unused
        /// assets over later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }
    }
}
