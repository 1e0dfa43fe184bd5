/*
 * Reports a next-player display as in progress while its background is active in the hierarchy,
 * and plays a sound when AnimationGoingIn is called.
 */
using Actions;
using valdetix;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class NextPlayerUI : valdetix.MonoBehaviourExtend
    {
        [SerializeField]
        private GameObject _bg;
        
        public bool InProgress
        {
            get
            {
                // activeInHierarchy is also false when any parent is inactive, even if _bg itself
                // is set active.
                return _bg.activeInHierarchy;
            }
        }

        public void AnimationGoingIn()
        {
            valdetix.GameCtrl.Push(new StartSfx("NextPlayer_AnimationGoingIn"));
        }

        public void AnimationGoingOut()
        { 
        }
    }
}
