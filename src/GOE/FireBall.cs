/*
 * A MoveTo path effect that also starts the trail named "Trail" after the movement tween begins,
 * when a TrailsCtrl is assigned.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GOE
{
    public class FireBall : MoveTo
    {
        /// <summary>
        /// Adds no fields; it only forwards the path, duration and easing to MoveTo.Data.
        /// </summary>
        public new class Data : MoveTo.Data
        {
            public Data(List<Vector3> path, float duration, iTween.EaseType easeType) : base(path, duration, easeType)
            {
            }
        }

        [SerializeField] private Effects.TrailsCtrl _trailsCtrl;

        public override void StartEffect()
        {
            base.StartEffect();

            if (_trailsCtrl != null)
            {
                _trailsCtrl.StartTrailsWithName("Trail", 0.1f, 1f);
            }
        }
    }
}
