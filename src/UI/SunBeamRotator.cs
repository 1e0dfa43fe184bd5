/*
 * Spins this object about its own position around the world Z axis at speed degrees per second.
 */
using valdetix;
using UnityEngine;

namespace UI
{
    public class SunBeamRotator : MonoBehaviourExtend
    {
        [SerializeField]
        float speed = 10f;

        void Update()
        {
            gameObject.transform.RotateAround(transform.position, new Vector3(0, 0, 1), speed * Time.deltaTime);
        }
    }
}
