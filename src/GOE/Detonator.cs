/*
 * Applies Detonator.Data to the effect: its loop count and whether the arrow is shown. Any other
 * EffectData type only gets the base loop handling.
 */
using UnityEngine;

namespace GOE
{
    public class Detonator : GOEffect
    {
        public class Data : EffectData
        {
            public bool ShowArrow;
        }

        [SerializeField] private GameObject _arrowContainer;

        public override void ApplyEffectData(EffectData data)
        {
            base.ApplyEffectData(data);
            var detonatorData = data as Data;
            if (detonatorData != null)
            {
                // Copied directly, so unlike the base call a LoopCount of -1 is stored too, which
                // OnEffectEnd treats as endless looping.
                LoopCount = detonatorData.LoopCount;
                _arrowContainer.SetActive(detonatorData.ShowArrow);
            }
        }
    }
}
