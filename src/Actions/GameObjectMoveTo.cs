/*
 * Coroutine action that tweens a game object to a target transform's position, and optionally its
 * rotation, using iTween with a set duration and easing. The moved object itself gets no
 * completion callback. Instead, an empty child object carrying GameObjectMoveToCallback receives
 * the same tweens with oncomplete messages, and the coroutine polls that object's flags until the
 * needed ones are set. The four-argument constructor keeps the default easeInOutSine easing.
 */
using System.Collections;

using valdetix;

using UnityEngine;

namespace Actions
{
	public class GameObjectMoveTo : GameCtrl.GCAction
	{
		private GameObject _object;
		private Transform _target;
        private float _duration = 1.0f;
		private bool _rotationIncluded;
        private iTween.EaseType _easeType = iTween.EaseType.easeInOutSine;

		public GameObjectMoveTo(GameObject obj, Transform target, float duration, bool rotationIncluded, iTween.EaseType easeType){
			UseCoroutine = true;
			_object = obj;
			_target = target;
			_duration = duration;
			_rotationIncluded = rotationIncluded;
            _easeType = easeType;
		}

        public GameObjectMoveTo(GameObject obj, Transform target, float duration, bool rotationIncluded){
			UseCoroutine = true;
			_object = obj;
			_target = target;
			_duration = duration;
			_rotationIncluded = rotationIncluded;
		}

		override public GameCtrl.GCResult DoActionBeforeCoroutine(GameCtrl controller){			
			return null;
		}

		override public IEnumerator DoActionCoroutine(GameCtrl controller)
		{
            // This helper's own tweens drive the completion flags that the loop below reads.
            GameObject abstractObject = new GameObject();

            abstractObject.name = "GOMoveToAbstract";
            abstractObject.transform.parent = _object.transform;

            var callback = abstractObject.AddComponent<GameObjectMoveToCallback>();


            // iTween sends OnMovementComplete to the helper when this tween ends, which sets
            // MovementOnEnd.
            iTween.MoveTo(abstractObject, iTween.Hash("x", _target.position.x,
                "y", _target.position.y,
                "z", _target.position.z,
                    "easetype", _easeType,
                "time", _duration,
                "oncomplete", "OnMovementComplete"
            ));

            // The real object gets the same target, easing and time but no callback, so both
            // tweens finish together.
            iTween.MoveTo(_object.gameObject, iTween.Hash("x", _target.position.x,
                "y", _target.position.y,
                "z", _target.position.z,
                    "easetype", _easeType,
                "time", _duration
            ));
            
            if (_rotationIncluded){
                
                // OnRotationComplete sets RotationOnEnd on the helper, and only this branch ever
                // triggers it.
                iTween.RotateTo(abstractObject, iTween.Hash("rotation", _target.transform.eulerAngles,
                    "easetype", _easeType,
                    "time", _duration,
                    "oncomplete", "OnRotationComplete"
                ));

                 iTween.RotateTo(_object.gameObject, iTween.Hash("rotation", _target.transform.eulerAngles,
                    "easetype", _easeType,
                    "time", _duration
                ));
			}

            // Rotation is awaited only when it was tweened. Otherwise RotationOnEnd stays false
            // and is ignored.
            while (!callback.MovementOnEnd || (_rotationIncluded && !callback.RotationOnEnd)){
                yield return null;
            }            

			// Snaps to the exact target afterwards, since tweens can stop just short of it. The
			// rotation is copied only when it was tweened; the helper object is then removed.
			_object.transform.position = _target.position;
			if (_rotationIncluded){
				_object.transform.eulerAngles = _target.eulerAngles;
			}
			Object.Destroy(abstractObject);
        }

        override public GameCtrl.GCResult DoActionAfterCoroutine(GameCtrl controller)
        {
            return null;
        }
	}
}
