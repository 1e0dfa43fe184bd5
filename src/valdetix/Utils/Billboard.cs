/*
 * Each frame after Update, turns the object so it faces along the camera's view direction, with
 * the camera's up as its own up.
 */
using UnityEngine;

namespace valdetix.Utils
{

    /// <summary>
    ///  Sets transform rotation towards the camera
    /// </summary>
    public class Billboard : MonoBehaviourExtend
    {

        [SerializeField] private bool _invertedForwardZ;

        void LateUpdate()
        {
            var forward = Vector3.forward;
            if (_invertedForwardZ)
            {
                // Negating Z makes the object's forward point back toward the camera instead of
                // away from it.
                forward = new Vector3(forward.x, forward.y, forward.z * (-1.0f));
            }

            // keep no rotation about trasnform.up
            var targetPos = (transform.position + Camera.main.transform.rotation * forward);
            // Using the camera's up for LookAt keeps the object upright relative to the screen,
            // not the world.
            var targetOrientation = Camera.main.transform.rotation * Vector3.up;

            transform.LookAt(targetPos, targetOrientation);
        }
    }

}
