/*
 * Exposes two inspector-set colors, a normal one and a warning one, through read-only properties.
 */
using UnityEngine;

namespace UI
{
    public class TimePanel : MonoBehaviour
    {
        [SerializeField]
        Color
            _colorNormal,
            _colorWarning;

        public Color ColorNormal { get { return _colorNormal; } }

        public Color ColorWarning { get { return _colorWarning; } }
    }
}
