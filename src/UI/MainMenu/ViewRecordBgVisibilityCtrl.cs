/*
 * Turns each background on only while it is near the camera's view, recomputing this only after
 * this object's own transform has moved more than 0.1 of the viewport width horizontally since the
 * last recomputation, plus once on the first Update.
 */
using UnityEngine;
using System.Collections.Generic;

namespace UI.MainMenu
{
    public class ViewRecordBgVisibilityCtrl : valdetix.MonoBehaviourExtend
    {
        [SerializeField]
        private Camera _camera;
        
        [SerializeField]        
        private List<GameObject> _backgrounds;

        private Vector2 _mainViewPort;

        private const float SENSIVITY = 0.1f;

        private bool _firstUpdate = true;

        void Start()
        {
            _mainViewPort = _camera.WorldToViewportPoint(transform.position);
        }

        void Update()
        {
            if (_firstUpdate)
            {
                UpdateVisibility(true);
                _firstUpdate = false;
            }
            else
            {
                UpdateVisibility(false);
            }
        }

        void UpdateVisibility(bool forced)
        {            
            var viewPort = _camera.WorldToViewportPoint(transform.position);
            var delta = Mathf.Abs(_mainViewPort.x - viewPort.x);
            if (delta > SENSIVITY || forced)
            {                
                foreach (var bg in _backgrounds)
                {
                    // Viewport x from 0 to 1 spans the screen, so a background stays on within
                    // half a screen width on either side, between -0.5 and 1.5.
                    var vp = _camera.WorldToViewportPoint(bg.transform.position);                    
                    bg.gameObject.SetActive(vp.x > -0.5f && vp.x < 1.5f);
                }
                _mainViewPort = viewPort;
            }
        }
    }
}
