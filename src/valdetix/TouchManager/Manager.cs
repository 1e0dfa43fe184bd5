/*
 * Polls the device touches each frame and turns them into TTouch objects keyed by finger id.
 * Update runs three passes. First it creates and wires a TTouch for each finger seen in its Began
 * phase. Then it forwards each tracked finger's phase and position to its TTouch. Finally it drops
 * touches that reached Ended. A TTouch raises its events into the Process methods, which pass each
 * event first to the HandledObjectsManager and then to the subclass's OnTouch hooks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace valdetix.TouchManager
{
    /// <summary>
    /// Tracks device touches and calls appropriate Manager functions
    /// Handling is also provided, see overridable functions
    /// </summary>
    public abstract class Manager : MonoBehaviourExtend
    {

        public const int SIMULATED_TOUCH_ID = 999;


        private Dictionary<int, TTouch> _touches;
        [SerializeField] private HandledObjectsManager _handledObjectsManager;



        public abstract void OnTouchBegan(TTouch ttouch);
        public abstract void OnTouchEnded(TTouch ttouch);
        public abstract void OnTouchMoved(TTouch ttouch);
        public abstract void OnTouchCanceled(TTouch ttouch);



        public void Clear()
        {
            // Start must have run first, because the dictionary is created there.
            _touches.Clear();
        }


        //----------------------------------------------------------------------
        // PROTECTED METHODS
        //----------------------------------------------------------------------

        protected virtual void Start()
        {

            _touches = new Dictionary<int, TTouch>();
        }


        /// <summary>
        /// Object handling runs before the subclass hook, so the touched Selectable has already
        /// reacted by the time OnTouchBegan runs.
        /// </summary>
        protected virtual void ProcessTouchBegan(TTouch ttouch)
        {
            _handledObjectsManager.OnTouchBegan(ttouch);
            OnTouchBegan(ttouch);
        }

        protected virtual void ProcessTouchMoved(TTouch ttouch)
        {
            _handledObjectsManager.OnTouchMoved(ttouch);
            OnTouchMoved(ttouch);
        }

        protected virtual void ProcessTouchEnded(TTouch ttouch)
        {
            _handledObjectsManager.OnTouchEnded(ttouch);
            OnTouchEnded(ttouch);
        }

        protected virtual void ProcessTouchCanceled(TTouch ttouch)
        {
            _handledObjectsManager.OnTouchCanceled(ttouch);
            OnTouchCanceled(ttouch);
        }


        protected virtual void Update()
        {
            Touch touch;
            for (int i = 0; i < Input.touches.Length; i++)
            {
                touch = Input.touches[i];
                // only begin is occured (not stored)
                if (!_touches.ContainsKey(touch.fingerId) && touch.phase == TouchPhase.Began)
                {
                    // Each new TTouch is wired to this manager's Process methods before it is
                    // stored, so its first Began in the next pass already reaches the handlers.
                    TTouch newTouch = new TTouch(touch.fingerId);
                    newTouch.SetOnTouchBeganHandler(this.ProcessTouchBegan);
                    newTouch.SetOnTouchMovedHandler(this.ProcessTouchMoved);
                    newTouch.SetOnTouchEndedHandler(this.ProcessTouchEnded);
                    newTouch.SetOnTouchCanceledHandler(this.ProcessTouchCanceled);
                    AddTouch(newTouch);
                }
            }

            // process all
            for (int i = 0; i < Input.touches.Length; i++)
            {

                // A finger whose Began was not seen (down before Start or Clear) is skipped
                // until it is lifted.
                TTouch ttouch;
                if (!_touches.TryGetValue(Input.touches[i].fingerId, out ttouch))
                {
                    continue;
                }
                touch = Input.touches[i];

                // forward further
                if (touch.phase == TouchPhase.Began)
                {
                    ttouch.ProcessTouchBegan(touch.position);
                }
                else if (touch.phase == TouchPhase.Moved)
                {
                    ttouch.ProcessTouchMoved(touch.position);
                }
                else if (touch.phase == TouchPhase.Ended)
                {
                    ttouch.ProcessTouchEnd(touch.position);
                }
                else if (touch.phase == TouchPhase.Canceled)
                {
                    ttouch.ProcessTouchCanceled(touch.position);
                }
            }

            // remove ended
            bool restart = true;
            while (restart)
            {
                // Removing from a Dictionary while enumerating it invalidates the enumerator. So
                // each removal breaks out and restarts the scan, until a full pass removes
                // nothing.
                restart = false;

                foreach (KeyValuePair<int, TTouch> ttouchKeyValue in _touches)
                {
                    TTouch ttouch = ttouchKeyValue.Value;
                    if (ttouch.Phase == TouchPhase.Ended)
                    {
                        _touches.Remove(ttouchKeyValue.Key);
                        restart = true;
                        break;
                    }
                }
            }
        }


        //----------------------------------------------------------------------
        // PRIVATE METHODS
        //----------------------------------------------------------------------

        private void AddTouch(TTouch touch)
        {
            // Dictionary.Add throws on a duplicate key; the ContainsKey check in Update keeps a
            // repeated Began from reaching here.
            _touches.Add(touch.ID, touch);
        }
    }

}
