/*
 * Moves the object along a path with iTween. ApplyEffectData stores the path and easing and snaps
 * the object to the first point. StartEffect runs the tween, whose completion calls OnEffectEnd by
 * name. ApplyEffectData must run first, because Path is only set there.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GOE
{
    public class MoveTo : GOEffect
    {
        public class Data : EffectData
        {
            public Data(List<Vector3> path, float duration, iTween.EaseType easeType)
            {
                EaseType = easeType;
                Duration = duration;
                Path = path;
            }

            public List<Vector3> Path { get; private set; }
            public float Duration { get; private set; }
            public iTween.EaseType EaseType { get; private set; }
        }

        public List<Vector3> Path { get; private set; }

        [SerializeField] private float _duration;
        private iTween.EaseType _easeType;

        protected override void Awake()
        {
            base.Awake();
        }

        public override void StartEffect()
        {
            Vector3[] path = Path.ToArray();
            // The base StartEffect is not called, so no "Start" animator trigger fires.
            iTween.MoveTo(gameObject, iTween.Hash("path", path,
                                                  "easetype", _easeType,
                                                  "time", _duration,
                                                  "oncomplete", "OnEffectEnd"));
        }

        public override void ApplyEffectData(EffectData data)
        {
            base.ApplyEffectData(data);
            var moveData = data as Data;
            Path = moveData.Path;
            _easeType = moveData.EaseType;
            // A non-positive duration keeps the serialized _duration from the prefab.
            if (moveData.Duration > 0)
            {
                _duration = moveData.Duration;
            }
            transform.position = Path[0];
        }
    }
}
