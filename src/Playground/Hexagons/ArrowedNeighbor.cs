/*
 * Hides its own game object when an effect calls OnEffectEnd.
 */
using UnityEngine;


namespace Playground.Hexagons
{
    public class ArrowedNeighbor : valdetix.MonoBehaviourExtend
    {

        public void OnEffectEnd()
        {
            gameObject.SetActive(false);
        }

    }
}
