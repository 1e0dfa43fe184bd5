/*
 * A particle effect that starts after a random delay and ends as soon as it is stopped.
 */
using UnityEngine;

namespace GOE
{
    public class PortalTarget : GOEffect
    {
        [SerializeField] private ParticleSystem _particleSystem;

        public override void StopEffect()
        {
            base.StopEffect();
            _particleSystem.Stop();
            OnEffectEnd();
        }

        void Start ()
        {
            // A random delay of 0 to 1.5 seconds means several targets do not start in step.
            _particleSystem.startDelay = Random.Range(0.0f, 1.5f);
            _particleSystem.Play();
        }
    }
}
