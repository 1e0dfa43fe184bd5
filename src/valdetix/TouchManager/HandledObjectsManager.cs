/*
 * Routes touch events to the Selectable under the finger. Each handler casts a ray from the
 * configured camera through the touch's screen position. The subclass then reorders or filters the
 * hits in ApplyRaycastPriorities, and the first hit's transform is taken as the touched object.
 * The Selectable found there is kept in _selectable and receives later Moved, Ended and Canceled
 * calls until the finger leaves it or the touch ends. Each handler also returns the full hit list
 * to its caller.
 */
using System.Collections.Generic;
using UnityEngine;

namespace valdetix.TouchManager
{
    /// <summary>
    /// Manages objects when they are touched
    /// when touch occurs it raycast into the scene and
    /// executes appropriate callbacks on Selectable scripts
    /// 
    /// It can be also inherited and callbacks (~Selectable script)
    /// can be left unused
    /// </summary>
    public abstract class HandledObjectsManager : MonoBehaviourExtend
    {


        [SerializeField] private Camera _camera;

        /// <summary>
        /// A single slot shared by all touches, so the events of a second finger act on whatever
        /// the last handler stored here.
        /// </summary>
        protected Selectable _selectable;
        protected Transform _handledTransform;


        public virtual List<RaycastHit> OnTouchBegan(TTouch ttouch)
        {
            List<RaycastHit> allHits = new List<RaycastHit>();

            _handledTransform = RayCast(ttouch.ActualPosition, ref allHits);

            if (_handledTransform != null)
            {
                _selectable = _handledTransform.GetComponent<Selectable>();
                // Ignored selectables are still stored but receive no calls, and the later
                // handlers skip them too.
                if (_selectable != null && !_selectable.TouchManagerIgnored)
                {
                    _selectable.TouchBegan(ttouch, _handledTransform);
                }
            }

            return allHits;
        }


        public virtual List<RaycastHit> OnTouchMoved(TTouch ttouch)
        {

            List<RaycastHit> allHits = new List<RaycastHit>();
            _handledTransform = RayCast(ttouch.ActualPosition, ref allHits);

            if (_selectable != null && !_selectable.TouchManagerIgnored)
            {
                _selectable.TouchMoved(ttouch, _handledTransform);
                // When the finger slides off, the selectable first gets one TouchMoved carrying
                // the new transform, which lets it drop its highlight. It is then released and
                // gets no TouchEnded for this touch.
                if (_handledTransform != _selectable.transform)
                {
                    _selectable = null;
                }
            }
            else if (_handledTransform != null)
            {
                // With nothing usable held, a selectable the finger slides onto is picked up and
                // starts receiving moves.
                _selectable = _handledTransform.GetComponent<Selectable>();
                if (_selectable != null && _handledTransform == _selectable.transform)
                {
                    _selectable.TouchMoved(ttouch, _handledTransform);
                }
            }

            return allHits;
        }


        public virtual List<RaycastHit> OnTouchEnded(TTouch ttouch)
        {

            List<RaycastHit> allHits = new List<RaycastHit>();
            // The hit transform is not needed here; the cast only fills the returned list.
            RayCast(ttouch.ActualPosition, ref allHits);

            if (_selectable != null && !_selectable.TouchManagerIgnored)
            {
                _selectable.TouchEnded(ttouch);
                _selectable = null;
            }

            return allHits;
        }


        public virtual List<RaycastHit> OnTouchCanceled(TTouch ttouch)
        {
            List<RaycastHit> allHits = new List<RaycastHit>();
            RayCast(ttouch.ActualPosition, ref allHits);

            if (_selectable != null && !_selectable.TouchManagerIgnored)
            {
                _selectable.TouchCanceled(ttouch);
                _selectable = null;
            }

            return allHits;
        }


        /// <summary>
        /// Shoot raycast
        /// </summary>
        /// <param name="touchPos">Touch position</param>
        /// <returns>Reference to overlapping object</returns>
        protected virtual Transform RayCast(Vector2 touchPos, ref List<RaycastHit> allHits)
        {

            Vector2 finalTouchPos = touchPos;
            var ray = _camera.ScreenPointToRay(finalTouchPos);

            // The caller's list is replaced rather than filled, which is why it is passed by ref.
            allHits = new List<RaycastHit>(Physics.RaycastAll(ray));
            ApplyRaycastPriorities(ref allHits);

            // Returns the first hit after prioritising, or null when the ray hits nothing.
            foreach (RaycastHit hit in allHits)
            {
                if (hit.transform != null)
                {
                    return hit.transform;
                }
            }

            return null;
        }


        protected abstract void ApplyRaycastPriorities(ref List<RaycastHit> allHits);

    }
}
