/*
 * Holds the state of one finger: its id, its starting, current and previous screen positions, and
 * the phase last reported. The Process methods are called by the touch poller. Each one updates
 * the phase, and Began and Moved also update positions. It then raises the matching event to
 * whatever handlers were added.
 */
using UnityEngine;


namespace valdetix.TouchManager
{


    /// <summary>
    /// Wraps a device touch, keeps its positions and phase
    /// and notifies registered handlers
    /// </summary>
    public class TTouch
    {


        public delegate void OnTouchBeganHandler(TTouch touch);
        public delegate void OnTouchMovedHandler(TTouch touch);
        public delegate void OnTouchEndedHandler(TTouch touch);
        public delegate void OnTouchCanceledHandler(TTouch touch);

        private event OnTouchBeganHandler OnTouchBegan;
        private event OnTouchMovedHandler OnTouchMoved;
        private event OnTouchEndedHandler OnTouchEnded;
        private event OnTouchCanceledHandler OnTouchCanceled;

        private int _id;

        private Vector2 _startingPos;
        private Vector2 _actualPos;
        private Vector2 _previousPos;


        public TTouch(int id)
        {
            _id = id;
        }


        #region PROPERTIES


        public TouchPhase Phase { get; private set; }
        public int ID { get { return _id; } }
        public Vector2 StartPosition { get { return _startingPos; } }
        public Vector2 ActualPosition { get { return _actualPos; } }
        public Vector2 PreviousPosition { get { return _previousPos; } }

        public float StartEndDelta { get { return Vector2.Distance(_startingPos, _actualPos); } }
        /// <summary>
        /// True once the finger is more than 10 units from where it began. From (0,0), (6,8) is
        /// exactly 10 and not dragged, while (9,9) is about 12.7 and dragged. Because it is
        /// measured from the start, returning near the start point makes it false again.
        /// </summary>
        public bool Dragged { get { return StartEndDelta > 10.0f; } }


        #endregion PROPERTIES



        public void SetOnTouchBeganHandler(OnTouchBeganHandler handler)
        {
            // Adds rather than replaces; each call registers one more handler.
            OnTouchBegan += handler;
        }
        public void SetOnTouchMovedHandler(OnTouchMovedHandler handler)
        {
            OnTouchMoved += handler;
        }
        public void SetOnTouchEndedHandler(OnTouchEndedHandler handler)
        {
            OnTouchEnded += handler;
        }
        public void SetOnTouchCanceledHandler(OnTouchCanceledHandler handler)
        {
            OnTouchCanceled += handler;
        }


        //----------------------------------------------------------------------
        // PUBLIC METHODS
        //----------------------------------------------------------------------

        public void ProcessTouchBegan(Vector2 position)
        {
            // All three positions are reset, so StartEndDelta begins at zero and PreviousPosition
            // has no stale value.
            this.Phase = TouchPhase.Began;
            _actualPos = position;
            _startingPos = position;
            _previousPos = position;
            if (OnTouchBegan != null)
            {
                OnTouchBegan(this);
            }
        }

        public void ProcessTouchMoved(Vector2 position)
        {
            this.Phase = TouchPhase.Moved;
            // PreviousPosition becomes the last current position, so it always lags ActualPosition
            // by one Moved call.
            _previousPos = _actualPos;
            _actualPos = position;
            if (OnTouchMoved != null)
            {
                OnTouchMoved(this);
            }
        }

        public void ProcessTouchEnd(Vector2 position)
        {
            // The position argument is not stored; positions keep their last Began or Moved value.
            this.Phase = TouchPhase.Ended;
            if (OnTouchEnded != null)
            {
                OnTouchEnded(this);
            }
        }

        public void ProcessTouchCanceled(Vector2 position)
        {
            this.Phase = TouchPhase.Canceled;
            if (OnTouchCanceled != null)
            {
                OnTouchCanceled(this);
            }
        }

    }

}
