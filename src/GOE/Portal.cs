/*
 * Starts the base animation and pushes the HexPortal sound action.
 */
using UnityEngine;

namespace GOE
{
    public class Portal : GOEffect
    {
        public override void StartEffect()
        {
            base.StartEffect();
            valdetix.GameCtrl.Push(new Actions.StartSfx("HexPortal"));
        }
    }
}
