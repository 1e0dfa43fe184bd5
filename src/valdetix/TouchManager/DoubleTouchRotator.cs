/*
 * Turns a two-finger gesture into a per-frame rotation step and reports its stages to a
 * RotatorListener. AnalyzeTouches is given the current touch set. It starts tracking when exactly
 * two touches appear and ends tracking when the count changes. While two touches are down it
 * measures the angle of the line between them and stores the wrapped change in Delta. The listener
 * hears activation, then the first real step (once both fingers count as dragged), then each step,
 * and finally the end.
 */
using System.Collections.Generic;
using UnityEngine;

namespace valdetix.TouchManager
{
    /// <summary>
    /// Track rotation angle of two touches (when double touched)
    /// and notify listener about it
    /// </summary>
    public class DoubleTouchRotator : MonoBehaviourExtend
    {

        [SerializeField] private float _speed = 10.0f;

        private bool _active;
        /// <summary>
        /// Optional; each notification is skipped while it is null.
        /// </summary>
        private RotatorListener _listener;

        #region VARIABLES

        private float _previousAngle; // rotation
        private float _actualAngle;
        private float _delta;
        /// <summary>
        /// Set on the first measured step and cleared at the end, so RotatorProgressStarted fires
        /// once per gesture.
        /// </summary>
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

            // Starting and processing can happen in the same call: the third check sees the
            // _active just set, so the starting frame is processed too.
            if (!_active && touches.Count == 2)
            {
                StartRotation(touches);
            }
            else if (_active && touches.Count != 2)
            {
                EndRotation(touches);
            }

            if (_active && touches.Count == 2)
            {
                ProcessRotation(touches);
            }

        }


        public void SetListener(RotatorListener listener)
        {
            _listener = listener;
        }


        //----------------------------------------------------------------------
        // PRIVATE METHODS
        //----------------------------------------------------------------------


        private void StartRotation(Dictionary<int, TTouch> touches)
        {
            _active = true;
            _delta = 0.0f;
            // Seeding both angles with the current angle makes the first measured step relative to
            // where the fingers were when the gesture began.
            _previousAngle = Angle(touches);
            _actualAngle = _previousAngle;

            if (_listener != null)
            {
                _listener.RotatorActivated();
            }
        }


        private void ProcessRotation(Dictionary<int, TTouch> touches)
        {

            TTouch t1 = null, t2 = null;
            Touches(touches, ref t1, ref t2);

            // Until both fingers have moved past the drag threshold of TTouch, nothing is
            // measured, _previousAngle stays put and Delta keeps its last value.
            if (!t1.Dragged || !t2.Dragged)
            {
                return;
            }

            _actualAngle = Angle(touches);
            // Both angles lie in [0, 360), so the difference is wrapped into [-180, 180]: a turn
            // across 0° reads as the small step it is, e.g. 359 → 1 gives 2.
            _delta = _actualAngle - _previousAngle;
            _delta = (_delta > 180) ? (_delta - 360) : (_delta < -180) ? (_delta + 360) : _delta;
            Debug.Log("DoubleTouchRotator.ProcessRotation() - delta:" + Delta);
            _previousAngle = _actualAngle;

            if (!_inProgress)
            {
                _inProgress = true;

                if (_listener != null)
                {
                    _listener.RotatorProgressStarted();
                }
            }

            if (_listener != null)
            {
                _listener.RotationInProgress();
            }

        }


        private void EndRotation(Dictionary<int, TTouch> touches)
        {

            // Zeroing Delta means anything that reads it after the gesture gets no leftover step.
            _delta = 0.0f;
            _active = false;
            _inProgress = false;
            
            if (_listener != null)
            {
                _listener.RotationFinished();
            }

        }


        /// <summary>
        /// Fills t1 and t2 with the first two values in the dictionary's enumeration order. Any
        /// further entries are ignored, and with fewer than two entries the rest stay null.
        /// </summary>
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
        /// Returns the direction of the line from t1 to t2 in [0, 360). The screen vector (dx, dy)
        /// is laid into the XZ plane, and Vector3.Angle gives its unsigned angle to +X. Swapping t1
        /// and t2 shifts the result by 180, so Delta is only meaningful while the two touches come
        /// out in the same order.
        /// </summary>
        private float Angle(Dictionary<int, TTouch> touches)
        {

            TTouch t1 = null, t2 = null;
            Touches(touches, ref t1, ref t2);

            Vector3 x1 = new Vector3((t2.ActualPosition - t1.ActualPosition).x, 0,
                (t2.ActualPosition - t1.ActualPosition).y);
            Vector3 x2 = new Vector3(1, 0, 0);
            float angle = Vector3.Angle(x1, x2);
            // The cross product with +X has a Y equal to dy, so its sign tells which side of X the
            // line lies on. For example, dx 0 and dy -5 give 90, which is signed to -90 and then
            // wrapped to 270.
            angle *= Mathf.Sign(Vector3.Cross(x1, x2).y);
            angle = (angle < 0) ? (angle + 360) : angle;

            Debug.Log("DoubleTouchRotator.Angle() - angle:" + angle);

            return angle;
        }
    }
}
