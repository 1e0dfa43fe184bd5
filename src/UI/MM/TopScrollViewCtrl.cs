/*
 * Makes one scroll view follow another: every frame the slave content takes the master content's
 * world position, overriding its own scrolling.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.MM
{
    public class TopScrollViewCtrl : MonoBehaviour
    {
        [SerializeField]
        private ScrollRect _masterScroll;

        [SerializeField]
        private ScrollRect _slaveScroll;

        void Update()
        {
            _slaveScroll.content.transform.position = _masterScroll.content.transform.position;
        }
    }
}
