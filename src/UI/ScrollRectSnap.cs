/*
 * Snaps a scroll view so that one child page of the content object comes to rest at this object's
 * position. While no touch or left mouse button is down and horizontal scroll velocity is low,
 * Update picks the nearest page, or one forced by GoToPage, and eases the content toward the
 * position that brings that page here. MovementTest compares content positions between frames and
 * calls DragEnd once movement stops with no input held, which passes the nearest page to the
 * OnDragEnd handlers. OnDrag clears both targets.
 */
using valdetix.Utils;
using UnityEngine;
using System;
using UI.MainMenu;
using UnityEngine.UI;

namespace UI
{
    public class ScrollRectSnap : MonoBehaviour
    {

        public delegate void OnDragEnd (GameObject target);
        [SerializeField]
        float _elasticity = 1.0f,
              _velocitySnappingFactor = 200f;
        [SerializeField]
        GameObject _content;
        /// <summary>
        /// _target is the page being eased to; _forcedTarget, set by GoToPage, overrides the
        /// nearest page until the snap completes or OnDrag runs.
        /// </summary>
        GameObject _target,
                   _forcedTarget;
        Vector3 _targetPosition;
        ScrollRect _scroll;
        bool _movementDetected;
        Vector3 _previousPosition;
        event OnDragEnd OnDragEndEvent;
		Delegate _onMovementEndDelegate;

        public void SetOnDragEndHandler (OnDragEnd handler)
        {
            this.OnDragEndEvent += handler;
        }

        public bool IsOnLastScreen{ get; private set; } 
        public bool IsOnFirstScreen{ get; private set; } 

        public enum Direction{ LEFT, RIGHT, UP, DOWN };

        /// <summary>
        /// Stored only; nothing here calls OnMovementEnd, so this callback is not invoked
        /// from here.
        /// </summary>
        public void SetOnMovementEndDelegate(Callback<Direction, bool, bool> callback)
		{
			_onMovementEndDelegate = callback;
		}

        /// <summary>
        /// Takes effect on the next frame that allows snapping; an index outside the children makes
        /// GetChild throw.
        /// </summary>
        public void GoToPage (int pageIndex)
        {
            _forcedTarget = _content.transform.GetChild (pageIndex).gameObject;
        }

        /// <summary>
        /// Returns the index of the page nearest this transform, or -1 when the content has no
        /// children; scrollRecord receives that page's ScrollRecord component.
        /// </summary>
        public int ActualPageIndex (ref UI.MainMenu.ScrollRecord scrollRecord)
        {
            int pageIndex = -1;

            FindNearest (null, ref pageIndex, ref scrollRecord);

            return pageIndex;
        }

        public int PageIndex (GameObject pageObj)
        {
			for (int i = 0; i < _content.transform.childCount; i++) 
			{
                if (_content.transform.GetChild (i).gameObject == pageObj)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Expects at least one page, since the nearest page's gameObject is read directly.
        /// </summary>
        public void DragEnd ()
        {
            _movementDetected = false;

            int index = -1;

            UI.MainMenu.ScrollRecord scrollRecord = null;

            _target = FindNearest (null, ref index, ref scrollRecord).gameObject;
            RecomputeTargetPosition (_target);
            if (OnDragEndEvent != null)
            {
                OnDragEndEvent(_target);
            }
        }

        public void OnDrag ()
        {
            _target = null;
            _forcedTarget = null;
        }

        /// <summary>
        /// Returns this transform's distance from the nearest page as a fraction of half the gap to
        /// the second nearest: pages 10 units apart give a half gap of 5, and a distance of 2 gives
        /// 0.4.
        /// </summary>
        public float HalfProgress ()
        {
            if (_content.transform.childCount < 2)
            {
                return 0.0f;
            }

            int index = -1;

            UI.MainMenu.ScrollRecord scrollRecord = null;

            Transform nearest = FindNearest (null, ref index, ref scrollRecord);

            int nearestIndex = index;

            // index is overwritten here, which is why the first page's index was saved in nearestIndex.
            Transform secondNearest = FindNearest (nearest, ref index, ref scrollRecord);

            float totalDistance = Vector3.Distance (nearest.position, secondNearest.position) * 0.5f;
            float dist = Vector3.Distance (transform.position, nearest.position);

			// Beyond the half gap with the first or last page nearest, the result is 1 without
			// folding.
			if(dist > totalDistance )
			{
				if(nearestIndex == 0 || nearestIndex == _content.transform.childCount - 1)
				{
					return 1.0f;
				}                
			}
			// Otherwise the distance folds back, e.g. half gap 5 and distance 7 give 5 - 2 = 3, so
			// 0.6.
			if (dist > totalDistance) 
			{
				dist = totalDistance - dist % totalDistance;
			} else 
			{
				dist = dist % totalDistance;
			}

			return dist / totalDistance;
        }

        public int PagesCount ()
        {
            return _content.transform.childCount;
        }

        /// <summary>
        /// Ties keep the lower index; index and scrollRecord change only when a page is chosen, so
        /// with none eligible they keep their values and null is returned.
        /// </summary>
        public Transform FindNearest (Transform exception, ref int index, ref UI.MainMenu.ScrollRecord scrollRecord)
        {
            float dist = float.MaxValue;
            Transform nearest = null;

            Transform trans = null;

            for (int i = 0; i < _content.transform.childCount; i++)
            {
                trans = _content.transform.GetChild (i);

                float actDist = Vector3.Distance (trans.transform.position, transform.position);

                if (actDist < dist && trans.transform != exception) {
                    dist = actDist;
                    index = i;
                    nearest = _content.transform.GetChild (i);
                    scrollRecord = _content.transform.GetChild (i).GetComponent<UI.MainMenu.ScrollRecord> ();
                }
            }

            return nearest;
        }

        void Start ()
        {
            _scroll = gameObject.GetComponent<ScrollRect> ();
        }

        void Update ()
        {
            HalfProgress ();
            if (Input.touchCount == 0 && !Input.GetMouseButton (0)) 
			{
				if ((_scroll.velocity.x < _velocitySnappingFactor && _scroll.velocity.x >= 0) 
					|| (_scroll.velocity.x > -_velocitySnappingFactor && _scroll.velocity.x <= 0)) 
				{
                    int index = -1;
                    UI.MainMenu.ScrollRecord scrollRecord = null;

                    GameObject target = FindNearest (null, ref index, ref scrollRecord).gameObject;

                    if (_forcedTarget != null)
                    {
                        target = _forcedTarget;
                    }

                    if (target != _target) 
					{
                        _target = target;
                        RecomputeTargetPosition (_target);
                    }

                    _content.transform.position = Vector3.Lerp (_content.transform.position, _targetPosition, _elasticity * Time.deltaTime);

                    // Lerp only approaches its goal, so each axis is compared after
                    // Tools.Round(..., 2); on a match the content is placed at the rounded
                    // position and both targets are cleared, ending any forced page.
                    float roundedX = Tools.Round( _content.transform.position.x, 2);
                    float roundedY = Tools.Round( _content.transform.position.y, 2);
                    float roundedZ = Tools.Round( _content.transform.position.z, 2);

                    if( Mathf.Approximately(roundedX, Tools.Round (_targetPosition.x, 2)) &&
                        Mathf.Approximately(roundedY, Tools.Round (_targetPosition.y, 2)) &&
                        Mathf.Approximately(roundedZ, Tools.Round (_targetPosition.z, 2)))
                    {
                        _content.transform.position = new Vector3 (roundedX, roundedY, roundedZ);
                        _target = null;
                        _forcedTarget = null;
                    }
                }
            }

            MovementTest ();
        }

        /// <summary>
        /// Movement from the snap Lerp counts too, so DragEnd also fires once a snap comes to rest.
        /// </summary>
        void MovementTest ()
        {
            if (!_movementDetected && _previousPosition != _content.transform.position) 
			{
                _movementDetected = true;
            } else if (_movementDetected && _previousPosition == _content.transform.position) 
			{
                // On mobile the drag ends when no finger is down; elsewhere when the left button
                // is not held.
                if (Application.platform == RuntimePlatform.IPhonePlayer || 
					Application.platform == RuntimePlatform.Android) 
				{
                    if (Input.touchCount == 0) 
					{
                        DragEnd ();
                    }
                } else if (!Input.GetMouseButton (0)) 
				{
                    DragEnd ();
                }
            }

            _previousPosition = _content.transform.position;
        }

        void OnMovementEnd(Direction dir, bool firstScreen, bool lastScreen)
		{
			Callback<Direction, bool, bool> callback = _onMovementEndDelegate as Callback<Direction, bool, bool>;
			if(callback != null)
			{
				callback( dir, firstScreen, lastScreen);
			}
		}


        /// <summary>
        /// E.g. content at x 0, page at x 300 and this transform at x 100 give a goal of x -200,
        /// which moves the page to x 100.
        /// </summary>
        void RecomputeTargetPosition (GameObject target)
        {
            _targetPosition = _content.transform.position - (target.transform.position - transform.position);
        }
    }
}
