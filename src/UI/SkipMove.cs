/*
 * Ends the current move early by pushing a process-move action with TimeIsUp set.
 */
using valdetix;
using UnityEngine;
using Actions;

namespace UI
{
    public class SkipMove : MonoBehaviourExtend
    {
        public void Skip()
        {
			GameCtrl.Push( new PlayersCtrlProcessMove{ TimeIsUp = true} );
        }
    }
}
