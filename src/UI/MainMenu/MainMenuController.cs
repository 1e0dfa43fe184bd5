/*
 * GameCtrl subclass for the main menu that does no work of its own. Every hook is empty, and the
 * start coroutine only sets IsReady and ends at once.
 */
using UnityEngine;
using Common;
using Common.Social;
using System.Collections.Generic;
using System.Collections;

namespace UI.MainMenu
{

  public class MainMenuController : valdetix.GameCtrl
  {
    #region GameCtrl implementation
    protected override void InternalInit()
    {
    }//InternalInit()

    /// <summary>
    /// Executed actions get no reaction here.
    /// </summary>
    protected override void ExecutedAction(GCAction action)
    {
    }//ExecutedAction()

    protected override IEnumerator StartCoroutine()
    {
      IsReady = true;
      yield break;
    }//StartCoroutine()

    protected override void OnActionCoroutineStart(string name)
    {
    }//OnActionCoroutineStart()

    protected override void OnActionCoroutineEnd()
    {
    }//OnActionCoroutineEnd()

    protected override void CorountinedActionAssigned(string corountinedAction)
    {
    }//CorountinedActionAssigned()

    protected override void CorountinedActionDeassigned()
    {
    }//CorountinedActionDeassigned()

    #endregion
  }// public class MainMenuController

}// namespace UI.MainMenu
