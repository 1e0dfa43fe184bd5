/*
 * Static interstitial entry points; as written, both queries return false and loadInterstitial has
 * an empty body.
 */
using UnityEngine;

namespace Common
{
    public class AdBinding
    {
        public static bool isInterstitalLoaded()
        {
            return false;
        }

        public static void loadInterstitial()
        {
        }

        public static bool showInterstitial()
        {
            return false;
        }
    }
}
