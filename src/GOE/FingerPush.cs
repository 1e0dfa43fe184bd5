/*
 * Picks how the finger-push hint looks from FingerPush.Data. The arrows-down variant hides the
 * glow. The under-character variant also hides the glow and moves the finger sprite into another
 * container.
 */
using UnityEngine;
using valdetix;

namespace GOE
{
    public class FingerPush : GOEffect
    {
        public enum VisualType
        {
            UNDEFINED,
            PUSH_ROTATED_ARROWS_DOWN,
            UNDER_CHARACTER
        }

        public class Data : EffectData
        {
            /// <summary>
            /// UNDEFINED matches neither branch in ApplyEffectData, so the prefab's visuals stay as
            /// authored.
            /// </summary>
            public VisualType VisualType = VisualType.UNDEFINED;

            public Data(VisualType visualType)
            {
                VisualType = visualType;
            }

            public Data()
            {
            }
        }

        [SerializeField] private GameObject _glowObject;
        [SerializeField] private GameObject _fingerSpriteObj;
        [SerializeField] private GameObject _fingerSpriteContainer;

        public override void ApplyEffectData(EffectData data)
        {
            base.ApplyEffectData(data);
            var fingerPushData = data as Data;
            Debug.Assert(fingerPushData != null, "GOE.FingerPush.ApplyEffectData(data) - data not found (wrong type of Data?)");
            if (fingerPushData.VisualType == VisualType.PUSH_ROTATED_ARROWS_DOWN)
            {
                _glowObject.SetActive(false);
            }
            else if (fingerPushData.VisualType == VisualType.UNDER_CHARACTER)
            {
                _glowObject.SetActive(false);

                // Assigning transform.parent keeps the world position, so the local position is
                // zeroed next to snap the sprite onto the container's origin.
                _fingerSpriteObj.transform.parent = _fingerSpriteContainer.transform;
                _fingerSpriteObj.transform.localPosition = Vector3.zero;
            }
        }
    }
}
