/*
 * Fires the animator's DelayedStart trigger after a random wait of 0 to 1.5 seconds, so effects
 * spawned together start their idle animation out of step.
 */
using UnityEngine;
using System.Collections;
using Playground.Hexagons;
using valdetix;

namespace GOE
{

  public class Aiming : GOEffect 
  {

    private void Start()
    {
      StartForkCoroutine(DelayedIdleAnimationCoroutine());
    }//Start()

    private IEnumerator DelayedIdleAnimationCoroutine()
    {
      yield return new WaitForSeconds(Random.Range(0.0f, 1.5f));
      _animator.SetTrigger("DelayedStart");
    }//DelayedIdleAnimationCoroutine()

  }// class Aiming 
} // namespace GOE
