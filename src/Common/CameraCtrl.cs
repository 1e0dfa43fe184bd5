/*
 * Moves the camera through Animator transitions. Callers fire a trigger by name, built from the
 * constants such as MOVEMENT_ATTACK_PREFIX plus an index, and poll InProgress to wait for the
 * move. Because the animator state changes only after its next update, _skipOneLoop keeps
 * InProgress true from StartMovement until the next Update.
 */
using UnityEngine;


using valdetix;
namespace Common
{
    public class CameraCtrl : MonoBehaviourExtend
    {
        public const string MOVEMENT_START_TO_IDLE       		    = "StartToIdle";
        public const string MOVEMENT_IDLE_TO_START       		    = "IdleToStart";

        public const string MOVEMENT_ATTACK_PREFIX                  = "Attack_";

        public const string MOVEMENT_GOTO_CATAPULT_PREFIX           = "GoToCatapult_";
        public const string MOVEMENT_CATAPULT_FOLLOW_BOMB_PREFIX    = "CatapultShot_";
        public const string MOVEMENT_CATAPULT_FROM_HIT_TO_IDLE_PREFIX = "CatapultGoToIdle_";

        [SerializeField] private Animator _animator;

        private bool _skipOneLoop = false;

        /// <summary>
        /// Hashes of full state paths compared with layer 0's nameHash; only ToIdle and Attack_0 to
        /// Attack_3 count as busy, so other states, such as catapult ones, read as idle.
        /// </summary>
        private int _anmToIdleState         = Animator.StringToHash("Base Layer.ToIdle");
        private int _anmAttack_0_State      = Animator.StringToHash("Base Layer.Attack_0");
        private int _anmAttack_1_State      = Animator.StringToHash("Base Layer.Attack_1");
        private int _anmAttack_2_State      = Animator.StringToHash("Base Layer.Attack_2");
        private int _anmAttack_3_State      = Animator.StringToHash("Base Layer.Attack_3");

        public bool InProgress
        {
            get
            {
                if ( _skipOneLoop == true               || 
                     _animator.GetCurrentAnimatorStateInfo(0).nameHash == _anmToIdleState   ||
                     _animator.GetCurrentAnimatorStateInfo(0).nameHash == _anmAttack_0_State ||
                     _animator.GetCurrentAnimatorStateInfo(0).nameHash == _anmAttack_1_State ||
                     _animator.GetCurrentAnimatorStateInfo(0).nameHash == _anmAttack_2_State ||
                     _animator.GetCurrentAnimatorStateInfo(0).nameHash == _anmAttack_3_State)
                    return true;
                
                return false;
            }
        }

        public void StartMovement( string triggerName )
        {
            _animator.SetTrigger( triggerName );
            // Covers the gap before the animator enters the new state, so a poll right after the
            // trigger does not see the old, idle state.
            _skipOneLoop = true;
        }
        
        void Update()
        {
            // Clears the guard one frame later, after which InProgress depends only on the
            // animator state.
            if ( _skipOneLoop == true )
                _skipOneLoop = false;
        }
    }
}
