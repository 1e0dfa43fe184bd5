/*
 * GOEffect that latches a flag when an animation event arrives. Other code can poll
 * AnimationCheckpointReached to wait for that point in the animation. The flag is never cleared
 * here except through the public setter.
 */
using UnityEngine;
using Playground.Hexagons;
using valdetix;

namespace GOE
{
  public class DeadCharacter : GOEffect
  {

    #region Variables
    private bool  _animationCheckpointReached;
    #endregion

    #region Properties
    public bool AnimationCheckpointReached
    {
      get
      {
        return _animationCheckpointReached;
      }
      set
      {
        _animationCheckpointReached = value;
      }
    }//AnimationCheckpointReached
    #endregion

    #region Interface
    
    #region Events

    protected override void OnAnimationEvent(string eventName)
    {
      base.OnAnimationEvent(eventName);
      // Set for any event name, after the base handling has run.
      _animationCheckpointReached = true;

    }//OnAnimationEvent()

    #endregion
    #endregion
  }// class DeadCharacter 
} // namespace GOE
