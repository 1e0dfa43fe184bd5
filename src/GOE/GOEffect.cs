/*
 * Base for animated effect prefabs. Callers apply EffectData, then call StartEffect and
 * StopEffect, which fire the "Start" and "Stop" animator triggers. Derived effects reach
 * OnEffectEnd or OnStopEnd when they finish. OnEffectEnd counts loops; on the last one it clears
 * InProgress, invokes the stored end callback and, if enabled, destroys the object, optionally
 * after a delay. OnAnimationEvent records the latest event name for polling until
 * AnimationEventHandled clears it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using valdetix;

namespace GOE
{
    public class GOEffect : MonoBehaviourExtend
    {
        [System.Serializable]
        public class AvailabilityLevelsInterval
        {
            public int MIN;
            public int MAX = 10000;
        }

        public class EffectData
        {
            /// <summary>
            /// The value -1 means ApplyEffectData leaves the prefab's serialized loop count
            /// unchanged.
            /// </summary>
            public int LoopCount = -1;
        }

        [SerializeField] protected Animator _animator;
        [SerializeField] private bool _executeImmediately;
        [SerializeField] private bool _autoDestruct = true;
        [SerializeField] private float _autoDestructDelay;
        [SerializeField] private bool _waitingForEnd = true;
        /// <summary>
        /// Number of plays before the effect finishes. A value of -1 loops forever, and 0 or 1
        /// finish on the first OnEffectEnd.
        /// </summary>
        [SerializeField] private int _loopCount = 1;
        [SerializeField] private AvailabilityLevelsInterval _availabilityLevelsInterval;

        private int _actualLoopCount;
        private string _animationEvent = string.Empty;
        private string _previousAnimationEvent = string.Empty;
        private System.Delegate _onEffectEndDelegate;

        public bool AutoDestruct
        {
            get { return _autoDestruct; }
        }

        public float AutoDestructDelay
        {
            get { return _autoDestructDelay; }
        }

        public bool WaitingForEnd
        {
            get { return _waitingForEnd; }
        }

        public bool ExecuteImmediately
        {
            get { return _executeImmediately; }
        }

        public bool InProgress { get; private set; }

        public int LoopCount
        {
            get { return _loopCount; }
            set { _loopCount = value; }
        }

        public int ActualLoopCount
        {
            get { return _actualLoopCount; }
            protected set { _actualLoopCount = value; }
        }

        public string AnimationEvent
        {
            get { return _animationEvent; }
        }

        public string PreviousAnimationEvent
        {
            get { return _previousAnimationEvent; } 
        }

        public AvailabilityLevelsInterval LevelsInterval
        {
            get { return _availabilityLevelsInterval; }
        }

        public virtual void StartEffect()
        {
            if (_animator != null)
            {
                _animator.SetTrigger("Start");
            }
        }

        public virtual void StopEffect()
        {
            if (_animator != null)
            {
                _animator.SetTrigger("Stop");
            }
        }

        public virtual void ApplyEffectData(EffectData data)
        {
            if (data != null && data.LoopCount != -1)
            {
                _loopCount = data.LoopCount;
            }
        }

        public void AnimationEventHandled()
        {
            _animationEvent = string.Empty;
        }

        protected virtual void Awake()
        {
            // InProgress is set true on creation, not in StartEffect. It turns false only in
            // OnStopEnd or on the final OnEffectEnd.
            InProgress = true;
            // Running immediately and waiting for the end are exclusive; the assert only logs an
            // error and does not stop execution.
            Debug.Assert(!(_executeImmediately && _waitingForEnd), "Effect cannot be started immediately, if it is waitingForEnd checked!!!");
        }

        /// <summary>
        /// Ends without counting loops and destroys at once, ignoring AutoDestructDelay.
        /// </summary>
        protected virtual void OnStopEnd()
        {
            InProgress = false;

            // The delegate is stored untyped and invoked only when it is a Callback<GOEffect>.
            var onEnd = _onEffectEndDelegate as Callback<GOEffect>;
            if (onEnd != null)
            {
                onEnd(this);
            }

            if (_autoDestruct)
            {
                Destroy(this.gameObject);
            }
        }

        protected virtual void OnEffectEnd()
        {
            // Example: with _loopCount 3, the calls that see _actualLoopCount 0 and 1 only
            // increment it; at 2 the test 2 < 2 fails and the effect finishes.
            if (_loopCount == -1 || (_loopCount > 0 && _actualLoopCount < _loopCount - 1))
            {
                _actualLoopCount++;
                return;
            }

            InProgress = false;

            var onEnd = _onEffectEndDelegate as Callback<GOEffect>;
            if (onEnd != null)
            {
                onEnd(this);
            }

            if (_autoDestruct)
            {
                if (AutoDestructDelay == 0.0f)
                {
                    Destroy(this.gameObject);
                }
                else
                {
                    StartForkCoroutine(DestroyCoroutine());
                }
            }
        }

        protected virtual void OnAnimationEvent(string eventName)
        {
            // Keeps one step of history, so PreviousAnimationEvent is empty if the last event was
            // already handled.
            _previousAnimationEvent = _animationEvent;
            _animationEvent = eventName;
        }

        private IEnumerator DestroyCoroutine()
        {
            yield return new WaitForSeconds(AutoDestructDelay);
            Destroy(this.gameObject);
        }
    }

    
}
