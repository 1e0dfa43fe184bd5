/*
 * Abstract base for a board unit that sits on one hexagon at a time and moves between hexagons. A
 * move detaches the unit from its old hexagon and attaches it to the new one. It then snaps the
 * unit into place, fires an animator trigger, or runs a 0.2-second iTween that calls
 * OnMovementComplete when it ends. Start subscribes to the global pause and unpause-finished
 * messages and connects the Selectable's callbacks, which rebroadcast selection as UNIT_SELECTED
 * or UNIT_DESELECTED. OnDestroy removes both subscriptions. Freeze, target, highlight and movement
 * changes reach subclasses through empty virtual hooks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Common;
using Playground.Hexagons;
using valdetix.TouchManager;
using Touches;
using valdetix;
using Units.Collectables;

namespace Units
{
    public abstract class Unit : GObject
    {
        /// <summary>
        /// Used as the iTween "time" in seconds, so every tweened step lasts 0.2 s whatever the
        /// distance between hexagons.
        /// </summary>
        const float _movementSpeedFactor = 0.2f;

        [SerializeField]
        private GameObject _container;
        [SerializeField]
        private int _playerId;
        [SerializeField]
        private Touches.Selectable _selectable;

        /// <summary>
        /// Not serialized; subclasses assign it through the FreezedVisual setter.
        /// </summary>
        private GameObject _freezedVisual;
        /// <summary>
        /// Entries are matched by GameObject name in GetTargetedVisual; an empty visual name
        /// toggles all of them together.
        /// </summary>
        [SerializeField]
        private List<GameObject> _targetedVisuals;
        [SerializeField]
        private List<GameObject> _highlightObjects;
        [SerializeField]
        private Material _materialNormal;
        [SerializeField]
        private Material _materialHighlight;
        [SerializeField]
        private Animator _unitAnimator;
        
        /// <summary>
        /// Written only by the ActualHexagon setter, so it stays null until the unit has been
        /// placed twice.
        /// </summary>
        private Hexagon _previousHexagon;
        private Hexagon _actualHexagon;
        private bool _isFreezed;

        private bool _isTargeted;
        private bool _isMoving;

        public int HowToPlayStageId = -1;

        public Touches.Selectable Selectable
        {
            get { return _selectable; }
            protected set { _selectable = value; }
        }

        public Hexagon PreviousHexagon
        {
            get { return _previousHexagon; }
        }

        public Hexagon ActualHexagon
        {
            get { return _actualHexagon; }
            // Shifts the old value into previous, so assigning the same hexagon twice makes
            // PreviousHexagon equal ActualHexagon.
            set 
            { 
                _previousHexagon = _actualHexagon;
                _actualHexagon = value; 
            }
        }
        public int PlayerId
        {
            get { return _playerId; }
            protected set { _playerId = value; }
        }
        public bool IsRotating
        {
            get;
            protected set;
        }
        public GameObject FreezedVisual
        {
            get { return _freezedVisual; }
            protected set { _freezedVisual = value; }
        }
        public bool Paused
        {
            get;
            private set;
        }
        public Animator UnitAnimator
        {
            get { return _unitAnimator;  }
        }

        public List<GameObject> HighlightObjects
        {
            get { return _highlightObjects; }
        }

        public Material MaterialNormal
        {
            get { return _materialNormal; }
        }

        public Material MaterialHighlight
        {
            get { return _materialHighlight; }
        }

        public bool IsFreezed
        {
            get { return _isFreezed; }
            set 
            { 
                // Setting true twice calls OnFreezedChange only once.
                if (_isFreezed == value)
                {
                    return;
                }
                _isFreezed = value;
                OnFreezedChange();
            }
        }

        public virtual bool IsMoving
        {
            get { return _isMoving; }
            protected set { _isMoving = value; }
        }

        public bool GetIsTargeted()
        {
            return _isTargeted;
        }

        public void SetIsTargeted(bool value, string visualName)
        {
            // A call with an unchanged value does nothing, so visualName is ignored and no hook
            // runs.
            if (_isTargeted != value)
            {
                _isTargeted = value;
                // Visuals are switched before the subclass hooks, so the hooks see the new
                // targeted state already shown.
                TargetedStatusChanged(visualName);
                if (_isTargeted)
                {
                    OnTargetedStatusEnabled();
                }
                else
                {
                    OnTargetedStatusDisabled();
                }
            }
        }

        //Coroutine to delay destroing an object, in case a certain time is specified
        public static IEnumerator DelayedDestroyCoroutine(float delay, GameObject obj) 
        {
            // With a delay of zero or less nothing is yielded, so Destroy is called in the same
            // step that starts the coroutine.
            if (delay > 0.0f)
            {
                yield return new WaitForSeconds(delay);
            }
            UnityEngine.Object.Destroy(obj);
        }

        public virtual void MoveToHexagon(Hexagon hexagon, bool immediately)
        {
            // An empty trigger sends a non-immediate move down the tween branch.
            MoveToHexagon(hexagon, immediately, string.Empty);
        }

        public virtual void MoveToHexagon(Hexagon hexagon, bool immediately, string animationTrigger)
        {
            // While paused the move is dropped entirely, so the hexagon links, ActualHexagon and
            // the position stay as they were.
            if (Paused)
            {
                return;
            }
            // The unit is detached before ActualHexagon is reassigned, and the setter records the
            // old hexagon as PreviousHexagon.
            if (ActualHexagon != null)
            {
                ActualHexagon.DettachUnit(this);
            }

            ActualHexagon = hexagon;
            // hexagon must not be null, because AttachUnit is called on it.
            ActualHexagon.AttachUnit(this);

            
            if (immediately)
            {
                // The unit snaps to the hexagon's x and z with y fixed at 0.01. IsMoving is not
                // touched on this path.
                transform.position = (new Vector3(hexagon.transform.position.x, 0.01f, hexagon.transform.position.z));
            }
            else
            {
                // Inside this class only OnMovementComplete clears IsMoving, so on this path it
                // stays true until that method is invoked.
                if (_unitAnimator != null && animationTrigger != string.Empty)
                {
                    IsMoving = true;
                    _unitAnimator.SetTrigger(animationTrigger);
                }
                else
                {
                    IsMoving = true;
                    Vector3 position = ActualHexagon.transform.position;
                    position.y = 0.01f;
                    // Linear ease to the hexagon at y 0.01. On completion iTween sends the
                    // OnMovementComplete message to this GameObject, which resets IsMoving.
                    iTween.MoveTo(gameObject, iTween.Hash("x", position.x, "y", position.y, "z", position.z, "easetype", iTween.EaseType.linear, "time", _movementSpeedFactor, "oncomplete", "OnMovementComplete"));
                }
            }
        }

        public virtual void Collect(Collectable collectable, bool fromDock)
        {
            // The collectable is removed from its hexagon before its GameObject is destroyed, so
            // the hexagon drops it first.
            collectable.ActualHexagon.DettachUnit(collectable);

            MonoBehaviourExtend.Destroy(collectable.gameObject);
        }

        protected override void Awake()
        {
            base.Awake();

            Paused = false;
        }

        protected override void Start()
        {
            // Each listener added here is removed in OnDestroy with the same method. The bool
            // payload of both messages is ignored.
            MessengerGlobal<bool>.AddListener("INGAME_PAUSE", UnitPause);
            MessengerGlobal<bool>.AddListener("INGAME_UNPAUSE_FINISHED", UnitUnpause);

            // Without a Selectable no handlers are connected, and the unit never broadcasts
            // selection messages.
            if (Selectable != null)
            {
                Selectable.SetOnSelectedHandler(OnSelected);
                Selectable.SetOnDeselectedHandler(OnDeselected);
                Selectable.SetOnHighlightEnabledHandler(OnHighlightEnabled);
            }
        }

        protected virtual void OnSelected(valdetix.TouchManager.Selectable selectable)
        {
            MessengerGlobal<Unit>.Broadcast("UNIT_SELECTED", this);
        }

        protected virtual void OnDeselected(valdetix.TouchManager.Selectable selectable)
        {
            MessengerGlobal<Unit>.Broadcast("UNIT_DESELECTED", this);
        }

        protected virtual void OnHighlightEnabled(valdetix.TouchManager.Selectable selectable, bool enabled)
        {
        }

        protected virtual void OnFreezedChange()
        {
        }

        protected virtual void OnTargetedStatusEnabled()
        {
        }

        protected virtual void OnTargetedStatusDisabled()
        {
        }

        /// <summary>
        /// Each visual is set to the current targeted flag, so it shows when targeting turns on and
        /// hides when it turns off.
        /// </summary>
        private void TargetedStatusChanged(string visualName)
        {
            if (_targetedVisuals != null)
            {
                // An empty name updates every targeted visual. Any other name updates only the
                // first visual with that exact name, or none if no name matches.
                if (visualName == string.Empty)
                {
                    for(int i=0; i<_targetedVisuals.Count; i++)
                    {
                        _targetedVisuals[i].gameObject.SetActive(GetIsTargeted());
                    }
                }
                else
                {
                    GameObject targetedVisual = GetTargetedVisual(visualName);
                    if (targetedVisual != null)
                    {
                        targetedVisual.gameObject.SetActive(GetIsTargeted());
                    }
                }
            }
        }

        private GameObject GetTargetedVisual(string visualName)
        {
            // An unassigned or empty list returns null, so a named lookup quietly does nothing.
            if (_targetedVisuals == null || (_targetedVisuals != null && _targetedVisuals.Count == 0))
                return null;
            for (int i = 0; i < _targetedVisuals.Count; i++)
            {
                if (_targetedVisuals[i].name == visualName)
                {
                    return _targetedVisuals[i];
                }
            }
            return null;
        }

        protected virtual void OnMovementComplete()
        {
            IsMoving = false;
        }

        protected override void OnDestroy()
        {
            MessengerGlobal<bool>.RemoveListener("INGAME_PAUSE", UnitPause);
            MessengerGlobal<bool>.RemoveListener("INGAME_UNPAUSE_FINISHED", UnitUnpause);
        }

        /// <summary>
        /// Assigns the same material to every highlight object; subclasses can pass MaterialNormal
        /// or MaterialHighlight to switch the look.
        /// </summary>
        protected virtual void SetMaterialForHighlightObjects(Material material)
        {
            for (int i = 0; i < HighlightObjects.Count; i++)
            {
                HighlightObjects[i].renderer.material = material;
            }
        }

        /// <summary>
        /// This is the only place in this class that sets IsRotating back to false.
        /// </summary>
        private void OnRotationComplete()
        {
            IsRotating = false;
        }

        private void UnitPause(bool value)
        {
            // Only MoveToHexagon checks this flag here.
            Paused = true;
        }

        /// <summary>
        /// Listens for the unpause-finished message, so moves stay blocked until that message
        /// arrives.
        /// </summary>
        private void UnitUnpause(bool value)
        {
            Paused = false;
        }
    }
}
