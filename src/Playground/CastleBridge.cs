/*
 * Opens and closes a castle gate in response to the global "OPEN_CASTLE_BRIDGE" and
 * "CLOSE_CASTLE_BRIDGE" messages, each carrying a player id, where -1 addresses every bridge.
 * Bridges on ice islands are forced open in Start and ignore both messages. After a trigger,
 * Update polls the animator until it rests in the Opened or Closed state, then clears InProgress.
 * When an opening finishes, it also plays a slam sound and spawns a dust effect. Listeners are
 * added in Start and removed in OnDestroy only if they were added.
 */
using UnityEngine;
using Playground;
using Common;
using Playground.Mechanisms;
using Units;
using Units.Collectables;
using Units.Characters;
using static Playground.PlayArea;
using valdetix;
using valdetix.TouchManager;

namespace Playground
{
    public class CastleBridge : valdetix.MonoBehaviourExtend
    {
        [SerializeField, HideInInspector]
        private Animator _animator;

        [SerializeField, HideInInspector]
        private int _playerId;

        [SerializeField, HideInInspector]
        private IslandType _islandType;

        /// <summary>
        /// Set only once Start has added the listeners, so OnDestroy does not remove listeners that
        /// were never added, for example if the object is destroyed before Start runs.
        /// </summary>
        private bool _messagesRegistered;

        private bool _inProgress;
        /// <summary>
        /// Right after a trigger is set, the animator can still report the old resting state, which
        /// would end the move at once; this flag skips that first check.
        /// </summary>
        private bool _skipOneIdleTest;
        /// <summary>
        /// Only OpenBridge sets this, so the slam and dust follow an opening but not a closing.
        /// </summary>
        private bool _runDustOnEnd;
        /// <summary>
        /// These are full-path hashes ("Base Layer.&lt;state&gt;") so they match nameHash of layer
        /// 0 in Update.
        /// </summary>
        private int _anmOpenedState = Animator.StringToHash("Base Layer.Opened");
        private int _anmClosedState = Animator.StringToHash("Base Layer.Closed");

        public bool InProgress { get { return _inProgress; } }
        public int PlayerId { get { return _playerId; } }
        public IslandType IslandType { get { return _islandType; } }

        private void Start()
        {
            MessengerGlobal<int>.AddListener("OPEN_CASTLE_BRIDGE", OpenBridge);
            MessengerGlobal<int>.AddListener("CLOSE_CASTLE_BRIDGE", CloseBridge);

            _messagesRegistered = true;

            // An ice bridge starts opened, and OpenBridge and CloseBridge return early for it.
            if (_islandType == IslandType.ICE)
                _animator.SetTrigger("ForcedOpen");
        }

        private void OnDestroy()
        {
            if (_messagesRegistered)
            {
                MessengerGlobal<int>.RemoveListener("OPEN_CASTLE_BRIDGE", OpenBridge);
                MessengerGlobal<int>.RemoveListener("CLOSE_CASTLE_BRIDGE", CloseBridge);
            }

        }
        private void Update()
        {
            if (_skipOneIdleTest)
                _skipOneIdleTest = false;
            else if (_inProgress)
            {
                // Reaching either resting state ends the move; which one is not checked.
                if (_animator.GetCurrentAnimatorStateInfo(0).nameHash == _anmClosedState || _animator.GetCurrentAnimatorStateInfo(0).nameHash == _anmOpenedState)
                {
                    _inProgress = false;

                    if (_runDustOnEnd)
                    {
                        GameCtrl.Push(new Actions.StartSfx("Doors_Slam", true));
                        var go = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Particles/BridgeDust"));
                        // The dust is placed on the ground (y = 0) under the bridge and turned to
                        // match it, then destroyed after 2 seconds.
                        go.transform.position = new Vector3(transform.position.x, 0f, transform.position.z);
                        go.transform.rotation = transform.rotation;
                        go.GetComponentInChildren<ParticleSystem>().Play();

                        StartForkCoroutine(Units.Unit.DelayedDestroyCoroutine(2f, go));
                        _runDustOnEnd = false;
                    }
                }
            }
        }

        private void OpenBridge(int playerId)
        {
            if (_islandType == IslandType.ICE)
                return;

            // -1 means every bridge; otherwise only the bridge whose _playerId matches reacts.
            if (playerId == -1 || _playerId == playerId)
            {
                _animator.SetTrigger("Open");
                _inProgress = true;
                _skipOneIdleTest = true;
                _runDustOnEnd = true;

                GameCtrl.Push(new Actions.StartSfx("Doors_Open", true));
            }

        }

        private void CloseBridge(int playerId)
        {
            if (_islandType == IslandType.ICE)
                return;

            if (playerId == -1 || _playerId == playerId)
            {
                _animator.SetTrigger("Close");
                _inProgress = true;
                _skipOneIdleTest = true;
            }
        }

    }
}
