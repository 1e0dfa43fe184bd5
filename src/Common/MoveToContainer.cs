/*
 * Tweens the object to a given position with a chosen ease and duration. When iTween reports
 * completion, a private event is raised to every handler registered through
 * SetOnMovementEndHandler.
 */
using UnityEngine;
using valdetix;


namespace Common
{
  public class MoveToContainer : MonoBehaviourExtend 
  {

    public void SetOnMovementEndHandler(OnMovementEndHandler handler)
    {
      // Handlers accumulate and are never removed here; registering the same one twice makes it
      // run twice per movement.
      OnMovementEnd += handler;
    }

    public void MoveTo(Vector3 position, iTween.EaseType easeType, float duration)
    {
      iTween.MoveTo(gameObject, iTween.Hash(  "x", position.x, 
                                              "y", position.y,
                                              "z", position.z,
                                              "easetype", easeType,
                                              "time", duration,
                                              "oncomplete", "OnMovementComplete"));
    }
    public delegate void OnMovementEndHandler();
    private event OnMovementEndHandler  OnMovementEnd;

    private void OnMovementComplete()
    {
      // The event is null while no handler is registered.
      if (OnMovementEnd!=null) 
      {
          OnMovementEnd();
      }
    }
    
  }// class MoveToContainer
}// namespace Common
