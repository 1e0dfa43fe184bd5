/*
 * Shows the splash scene for a set time: Awake initializes the AppStoreKit singleton and the
 * Facebook binding, and Update loads the main menu scene once the duration has passed.
 */
using UnityEngine;
using valdetix;
using Common;
using Common.Social;
using valdetix.Sys;

namespace UI
{
    public class SplashCtrl : MonoBehaviourExtend
    {
        [SerializeField]
        float _duration = 1.0f;
        float _startingTime;
        
        void Awake()
        {
            _startingTime = Time.timeSinceLevelLoad;

			Singleton<AppStoreKit>.Instance.Initialize();
			FacebookBinding.init();
        }
        
        void Update()
        {
            // Elapsed time is measured in seconds since level load, from the moment Awake ran.
            if (Time.timeSinceLevelLoad > _startingTime + _duration )
            {
                Application.LoadLevel(Config.SCENE_MAINMENU);
            }
        }
    }
}
