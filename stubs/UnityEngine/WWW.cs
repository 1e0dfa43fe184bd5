// Stand-in for the Unity engine's WWW: only the URL escaping helper the game uses; it never touches the network.
namespace UnityEngine
{
    public class WWW
    {
        // Like Unity: spaces become '+', other reserved characters %XX.
        public static string EscapeURL(string s)
        {
            return System.Net.WebUtility.UrlEncode(s);
        }
    }
}
