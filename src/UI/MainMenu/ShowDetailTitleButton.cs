/*
 * Broadcasts MSG_SHOW_ACTUAL_PLAYGROUND_DETAIL with -1 as its int argument; a listener must
 * register with this exact string, most simply via the constant.
 */
using UnityEngine;

namespace UI.MainMenu
{
    public class ShowDetailTitleButton : valdetix.MonoBehaviourExtend
    {
        public const string MSG_SHOW_ACTUAL_PLAYGROUND_DETAIL = "UI.MainMenu.ShowDeatilTitleButton.MSG_SHOW_ACTUAL_PLAYGROUND_DETAIL";
        
        public void ProcessAction()
        {
            MessengerGlobal<int>.Broadcast(MSG_SHOW_ACTUAL_PLAYGROUND_DETAIL, -1);
        }
    }
}
