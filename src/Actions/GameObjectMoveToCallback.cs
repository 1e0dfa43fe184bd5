/*
 * Completion flags for GameObjectMoveTo. Both start false in Awake and are set true only by the
 * iTween oncomplete messages OnMovementComplete and OnRotationComplete sent to this object.
 */
using UnityEngine;

using Common;
using valdetix;

namespace Actions
{
	public class GameObjectMoveToCallback : MonoBehaviourExtend
	{
        public bool MovementOnEnd { get; private set; }
        public bool RotationOnEnd { get; private set; }
        
        void Awake() {
            MovementOnEnd = false;
            RotationOnEnd = false;
        }

		void OnRotationComplete() {
            RotationOnEnd = true;
        }

        void OnMovementComplete() {
            MovementOnEnd = true;
        }
	}
}
