/*
 * Makes the object hop in place. StartSimulation records the current local position and tweens up
 * by Height over half of Duration, easing out. The tween's completion callback then tweens back to
 * the recorded position over the other half, easing in. The second callback clears InProgress, so
 * InProgress is true from the start call until landing. Calling StartSimulation during a jump
 * records the raised position as the new base.
 */
using UnityEngine;
using valdetix;
namespace Common
{
  public class JumpSimulation : MonoBehaviourExtend 
  {

    #region Variables
    /// <summary>
    /// Captured at each start; both tween legs use it, so the down leg lands exactly where the jump
    /// began.
    /// </summary>
    private Vector3 _startingPosition;

    public float Height = 1.0f;
    public float Duration = 1.0f;
    #endregion

    public bool InProgress
    {
      get;
      private set;
    }

    #region Interface
    /// <summary>
    /// Overwrites the public fields, so later parameterless calls reuse these values.
    /// </summary>
    public void StartSimulation(float duration, float height)
    {
      Duration = duration;
      Height = height;
      StartSimulation();
    }//StartSimulation()

    public void StartSimulation()
    {
      _startingPosition = this.transform.localPosition;

      InProgress = true;

      // With Duration 1 and Height 1, the object rises 1 unit in 0.5 s. iTween invokes oncomplete
      // by method name, so the string must match OnMovementUpCompleted.
      iTween.MoveTo(this.gameObject, iTween.Hash("x", _startingPosition.x,
                                                 "y", _startingPosition.y + Height,
                                                 "z", _startingPosition.z,
                                                 "easetype", iTween.EaseType.easeOutSine,
                                                 "time", Duration * 0.5f,
                                               "IsLocal", true,
                                                 "oncomplete", "OnMovementUpCompleted"));
    }//StartSimulation()
    #endregion

    #region Events
    private void Start()
    {
      InProgress = false;
    }//Start();

    private void OnMovementUpCompleted()
    {
      iTween.MoveTo(this.gameObject, iTween.Hash("x", _startingPosition.x,
                                                 "y", _startingPosition.y,
                                                 "z", _startingPosition.z,
                                                 "easetype", iTween.EaseType.easeInSine,
                                                 "time", Duration *0.5f,
                                               "IsLocal", true,
                                                 "oncomplete", "OnMovementDownCompleted"));
    }//OnMovementUpCompleted()

    private void OnMovementDownCompleted()
    {
      // Callers can poll InProgress to wait for the landing.
      InProgress = false;
    }//OnMovementDownCompleted()
    #endregion
  }// class JumpSimulation
}// namespace Common
