/*
 * Turns a two-finger gesture into a per-frame change in the distance between the fingers and
 * reports its stages to a ZoomingListener. AnalyzeTouches follows the same start, process and end
 * cycle as the rotation tracker. Tracking begins when exactly two touches are present and ends as
 * soon as the count differs. Delta is measured only on frames where both fingers count as dragged,
 * and it is zeroed on start and end.
 */
using System.Collections.Generic;
using UnityEngine;

namespace valdetix.TouchManager
{
    /// <summary>
    /// Track differences of distance between two touches (when double touched)
    /// and notify listener about it
    /// </summary>
    public class DoubleTouchZoom : MonoBehaviourExtend
    {

        [SerializeField] private float _speed = 0.1f;

        private bool _active;
        /// <summary>
        /// Optional; each notification is skipped while it is null.
        /// </summary>
        private ZoomingListener _listener;

        #region VARIABLES

        private float _previousDistance; // zoom
        private float _actualDistance;
        private float _delta;
        private bool _inProgress;

        #endregion VARIABLES


        #region PROPERTIES

        public bool InProgress { get { return _inProgress; } }
        public bool Active { get { return _active; } }
        public float Delta { get { return _delta; } }
        public float Speed { get { return _speed; } }


        #endregion PROPERTIES



        /// <summary>
        /// Analyze touches (only two are expected)
        /// </summary>
        /// <param name="touches"></param>
        public void AnalyzeTouches(Dictionary<int, TTouch> touches)
        {

            // Starting and processing can happen in the same call, because the third check sees
            // the _active just set.
            if (!_active && touches.Count == 2)
            {
                StartZooming(touches);
            }
            else if (_active && touches.Count != 2)
            {
                EndZooming(touches);
            }

            if (_active && touches.Count == 2)
            {
                ProcessZooming(touches);
            }

        }


        public void SetListener(ZoomingListener listener)
        {
            _listener = listener;
        }

 

        //----------------------------------------------------------------------
        // PRIVATE METHODS
        //----------------------------------------------------------------------


        private void StartZooming(Dictionary<int, TTouch> touches)
        {
            _active = true;
            _delta = 0.0f;
            // Seeding both distances makes the first measured step relative to the finger spread
            // at the start of the gesture.
            _previousDistance = Distance(touches);
            _actualDistance = _previousDistance;

            if (_listener != null)
            {
                _listener.ZoomingActivated();
            }
        }


        private void ProcessZooming(Dictionary<int, TTouch> touches)
        {

            TTouch t1 = null, t2 = null;
            Touches(touches, ref t1, ref t2);

            // No step is taken until both fingers have moved past the drag threshold of TTouch;
            // meanwhile Delta keeps its last value.
            if (!t1.Dragged || !t2.Dragged)
            {
                return;
            }

            _actualDistance = Distance(touches);
            // Delta is in screen pixels and is positive when the fingers spread. For example,
            // distances of 100 then 120 give +20, and 120 then 110 give -10.
            _delta = _actualDistance - _previousDistance;
            Debug.Log("DoubleTouchRotator.ProcessRotation() - delta:" + Delta);
            _previousDistance = _actualDistance;

            // Fires ZoomingProgressStarted once per gesture, on its first measured step.
            if (!_inProgress)
            {
                _inProgress = true;

                if (_listener != null)
                {
                    _listener.ZoomingProgressStarted();
                }
            }

            if (_listener != null)
            {
                _listener.ZoomingInProgress();
            }

        }


        private void EndZooming(Dictionary<int, TTouch> touches)
        {

            _delta = 0.0f;
            _active = false;
            _inProgress = false;

            if (_listener != null)
            {
                _listener.ZoomingFinished();
            }

        }


        private void Touches(Dictionary<int, TTouch> touches, ref TTouch t1, ref TTouch t2)
        {
            foreach (KeyValuePair<int, TTouch> ttouch in touches)
            {
                if (t1 == null)
                {
                    t1 = ttouch.Value;
                }
                else if (t2 == null)
                {
                    t2 = ttouch.Value;
                }
            }
        }


        /// <summary>
        /// Uses the first two touches in enumeration order; distance is symmetric, so their order
        /// does not matter here.
        /// </summary>
        private float Distance(Dictionary<int, TTouch> touches)
        {

            TTouch t1 = null, t2 = null;
            Touches(touches, ref t1, ref t2);

            return Vector2.Distance(t1.ActualPosition, t2.ActualPosition);
        }

    }
}
