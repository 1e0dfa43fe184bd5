/*
 * Places a camera by snapping or tweening it to a named child of _allCameraPivots, or keeps
 * turning it toward a target object each frame. While a target is set, pivot moves are ignored.
 */
using UnityEngine;


using valdetix;

using Actions;

namespace Common
{
    public class CameraCtrl_old : MonoBehaviourExtend
    {
		public const string PIVOT_STARTING = "PivotStart";
		public const string PIVOT_INGAME   = "PivotIngame";
		
        [SerializeField] private Camera     _camera;
        [SerializeField] private GameObject _allCameraPivots;
		
        private GameObject _lookAtObj;
		
		private Transform _actualPivot;
		
		//Look At Method
        public void SetLookAtObj( GameObject obj )
        {
            _lookAtObj = obj;
            // Clearing the target snaps the camera back to the last pivot; GoToPivot must have run
            // first so _actualPivot is set.
            if ( _lookAtObj == null )
            {
        		_camera.gameObject.transform.position = _actualPivot.position;
        		_camera.gameObject.transform.rotation = _actualPivot.rotation;
                return ;
            }
        }

        void Update()
        {
            if ( _lookAtObj != null )
            {
                _camera.transform.LookAt( _lookAtObj.transform.position );
            }
        }

		//Go To Pivot Method
		public void GoToPivot( string pivotName, bool forced, float duration)
		{
			// Pivot changes are ignored while a look-at target is set.
			if ( _lookAtObj != null )
				return ;
			
			// Transform.Find looks among the pivot root's children by name.
			_actualPivot = _allCameraPivots.transform.Find (pivotName );
			Debug.Assert ( _actualPivot, "Common.CameraCtrl.GoToPivot() - pivot with name: " + pivotName + " NOT FOUND!", false );

			//---------------------------------------
			if ( forced == true )
			{
				_camera.gameObject.transform.position = _actualPivot.position;
				_camera.gameObject.transform.rotation = _actualPivot.rotation;
			}
			else
			{
	            // Queues a timed move to the pivot through GameCtrl instead of snapping.
	            GameObjectMoveTo action = new GameObjectMoveTo ( _camera.gameObject, _actualPivot, duration, true );
	            GameCtrl.Push( action );
	        }
		}
    }
}
