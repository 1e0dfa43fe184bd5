/*
 * Base tile of the hex board. A tile finds its neighbors by matching locator transforms against
 * other tiles' centres and tracks the units standing on it. It can turn in place with an optional
 * lift using iTween, whose completion callbacks clear IsMoving and IsRotating to end the
 * coroutine's waits. Any character selection or deselection drops the tile's own selection,
 * through listeners added in Start and removed in OnDestroy. Static helpers highlight the tiles
 * reachable from a tile through chains of arrows tiles, and look up tiles by locator, world
 * position or screen position.
 */
namespace Playground.Hexagons
{
    using System.Collections.Generic;
    using Common;
    using valdetix.TouchManager;
    using Playground.Mechanisms;
    using System.Collections;
    using Touches;
    using UnityEngine;
    using Units;
    using Units.Characters;

    public abstract class Hexagon : Units.Unit
    {
        public enum HexagonType { NORMAL, ARROWS, DETONATOR, BARRIER, DOCK, PORTAL, ALL };
        protected const float ROTATION_EFFECT_ROTATION_SPEED = 0.15f;
        /// <summary>
        /// The base rotation uses ROTATION_EFFECT_MOVEMENT_SPEED as the iTween time in seconds for
        /// each of the lift, turn and drop. A lifted turn therefore lasts about 0.45 s.
        /// </summary>
        protected const float ROTATION_EFFECT_MOVEMENT_SPEED = 0.15f;
        protected const float ROTATION_EFFECT_MOVEMENT_HIGH = 1f;

        [SerializeField] private GameObject _visual;
        /// <summary>
        /// Transforms placed where neighboring tiles would sit. FindNearestHexagons turns them into
        /// _neighborsHexagons.
        /// </summary>
        [SerializeField] private List<Transform> _neighborsLocators;
        [SerializeField] private HexagonDefinition _definition;

        /// <summary>
        /// Stays null until FindNeighbors runs, so IsNeighbor, NeighborsForMove and
        /// FindOppositeNeighbor need FindNeighbors to be called first.
        /// </summary>
        private List<Hexagon> _neighborsHexagons;
        private List<Unit> _attachedUnits;
        /// <summary>
        /// The tile's offset from its origin while lifting or dropping; it is reset to zero at rest
        /// and while turning.
        /// </summary>
        private Vector3 _rotationEffectMovementOffset;
        /// <summary>
        /// Captured in Start. The lift and the drop both tween relative to this point, so the base
        /// rotation ends where the tile started.
        /// </summary>
        private Vector3 _originPosition;
        /// <summary>
        /// Lets OnDestroy remove the listeners only when Start added them, which covers tiles
        /// destroyed before Start.
        /// </summary>
        private bool _messagesRegistered;
        private bool _isPartOfMechanism;

        protected Hexagon()
        {
            // empty
        }

        #region Accessors

        public HexagonDefinition Definition
        {
            get
            {
                return this._definition;
            }
        }

        public List<Hexagon> NeighborsHexagons
        {
            get
            {
                return this._neighborsHexagons;
            }
        }

        public List<Unit> AttachedUnits
        {
            get
            {
                return this._attachedUnits;
            }
        }

        public GameObject Visual
        {
            get
            {
                return this._visual;
            }
            protected set
            {
                this._visual = value;
            }
        }

        public Vector3 RotationEffectMovementOffset
        {
            get
            {
                return this._rotationEffectMovementOffset;
            }
            protected set
            {
                this._rotationEffectMovementOffset = value;
            }
        }

        public Vector3 OriginPosition
        {
            get
            {
                return this._originPosition;
            }
            protected set
            {
                this._originPosition = value;
            }
        }

        public List<Transform> NeighborsLocators
        {
            get
            {
                return this._neighborsLocators;
            }
        }

        public bool IsPartiOfMechanism
        {
            get
            {
                return this._isPartOfMechanism;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Only this method sets the flag, and nothing here clears it.
        /// </summary>
        public void SetAsPartOfMechanism()
        {
            this._isPartOfMechanism = true;
        }

        /// <summary>
        /// Returns the arrows tiles among those given whose arrow neighbors include this tile. A
        /// null or empty input gives an empty list. Find returns the matching tile, which Unity's
        /// object-to-bool conversion treats as true.
        /// </summary>
        public List<HexArrows> GetAllConnectedArrows(List<Hexagon> availableHexagons)
        {
            List<HexArrows> arrows = new List<HexArrows>();

            if (availableHexagons == null || availableHexagons.Count == 0)
            {
                return arrows;
            }

            for (int i = 0; i < availableHexagons.Count; i++)
            {
                HexArrows arrow = availableHexagons[i] as HexArrows;
                if (arrow == null)
                {
                    continue;
                }
                if (arrow.ArrowsNeighborsHexagons.Find(x => x == this))
                {
                    arrows.Add(arrow);
                }
            }

            return arrows;
        }

        public void FindNeighbors()
        {
            this.FindNeighbors(GameController.HexagonScripts());
        }

        /// <summary>
        /// Finds the neighbor on the far side from the given one. The direction to the given
        /// neighbor is flattened to y = 0 and compared with the direction to each neighbor, and the
        /// first one above 170 degrees is returned. For example, a neighbor at +x matches one at -x
        /// (180 degrees). The given neighbor scores 0 degrees, so it is never returned. The result
        /// is null when the tile is not a neighbor or nothing qualifies.
        /// </summary>
        public Hexagon FindOppositeNeighbor(Hexagon neighbor)
        {
            if (!this.IsNeighbor(neighbor))
            {
                return null;
            }

            Vector3 directionToNeighbot = neighbor.transform.position - this.transform.position;
            directionToNeighbot.y = 0f;

            for (int i = 0; i < this._neighborsHexagons.Count; i++)
            {
                Vector3 directionToCompare = this._neighborsHexagons[i].transform.position - this.transform.position;
                float angle = Vector3.Angle(directionToNeighbot, directionToCompare);

                if (angle > 170 && angle < 190)
                {
                    return this._neighborsHexagons[i];
                }
            }

            return null;
        }

        /// <summary>
        /// The old list is cleared in place before it is replaced, so any caller still holding it
        /// sees an empty list.
        /// </summary>
        public virtual void FindNeighbors(List<Hexagon> hexagons)
        {
            if (this._neighborsHexagons != null)
            {
                this._neighborsHexagons.Clear();
            }

            this._neighborsHexagons = FindNearestHexagons(this._neighborsLocators, hexagons);
        }

        public bool IsNeighbor(Hexagon hexagon)
        {
            for (int i = 0; i < this.NeighborsHexagons.Count; i++)
            {
                if (hexagon == this.NeighborsHexagons[i])
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Calls that arrive while a move or rotation is running are dropped, not queued.
        /// </summary>
        public virtual void Rotate(float angle, bool ignoreMoves, bool withUpMovement)
        {
            if (this.IsMoving || this.IsRotating)
            {
                return;
            }

            this.StartForkCoroutine(this.RotateCoroutine(angle, ignoreMoves, withUpMovement));
        }

        /// <summary>
        /// Returns a copy that callers can change freely. Subclasses can override it to narrow the
        /// set that path highlighting walks.
        /// </summary>
        public virtual List<Hexagon> NeighborsForMove()
        {
            List<Hexagon> realNeigbours = new List<Hexagon>();

            for (int i = 0; i < this.NeighborsHexagons.Count; i++)
            {
                realNeigbours.Add(this.NeighborsHexagons[i]);
            }

            return realNeigbours;
        }

        public bool IsAttached(Unit unit)
        {
            for (int i = 0; i < this._attachedUnits.Count; i++)
            {
                if (this._attachedUnits[i] == unit)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates the list if Awake has not run yet, and returns false for a unit that is already
        /// attached.
        /// </summary>
        public virtual bool AttachUnit(Unit unit)
        {
            if (this._attachedUnits == null)
            {
                this._attachedUnits = new List<Unit>();
            }

            if (this.IsAttached(unit))
            {
                return false;
            }

            this._attachedUnits.Add(unit);

            return true;
        }

        public bool DettachUnit(Unit unit)
        {
            if (!this.IsAttached(unit))
            {
                return false;
            }

            this._attachedUnits.Remove(unit);

            return true;
        }

        /// <summary>
        /// Returns the first attached unit of type T in attach order, or null when there is none.
        /// </summary>
        public T AttachedUnit<T>() where T : Unit
        {
            for (int i = 0; i < _attachedUnits.Count; i++)
            {
                T unit = _attachedUnits[i] as T;
                if (unit != null)
                {
                    return unit;
                }
            }

            return null;
        }

        public virtual void ProcessPlayerChange()
        {
            // empty
        }

        /// <summary>
        /// Rebuilds the neighbor list from current positions once a mechanism has finished.
        /// </summary>
        public virtual void OnMechanismEnd(Mechanism mechanism)
        {
            this.FindNeighbors();
        }
        #endregion

        #region Virtuals
        /// <summary>
        /// Runs up to three phases, each waiting on a flag that an iTween callback clears. With
        /// withUpMovement, the tile first rises 1 unit above its origin and reports its offset
        /// through OnMoving each frame. It then turns to its current y angle plus angle, with x and
        /// z zeroed, calling OnRotationInProgress each frame; for example, y 60 and angle 60 give
        /// 120. Finally it drops back to the origin and OnRotationEnd runs.
        /// </summary>
        protected virtual IEnumerator RotateCoroutine(float angle, bool ignoreMoves, bool withUpMovement)
        {
            if (withUpMovement)
            {
                this.IsMoving = true;
                iTween.MoveTo(
                    this.gameObject, 
                    iTween.Hash(
                        "x", _originPosition.x, 
                        "y", _originPosition.y + 1f, 
                        "z", _originPosition.z,
                        "easetype", iTween.EaseType.linear,
                        "time", ROTATION_EFFECT_MOVEMENT_SPEED,
                        "oncomplete", "OnMovementComplete"));

                while (this.IsMoving)
                {
                    this._rotationEffectMovementOffset = this.gameObject.transform.position - this._originPosition;
                    this.OnMoving();
                    yield return null;
                }
            }

            this._rotationEffectMovementOffset = Vector3.zero;
            this.IsRotating = true;
            iTween.RotateTo(
                this.gameObject,
                iTween.Hash(
                    "x", 0,
                    "y", this.gameObject.transform.eulerAngles.y + angle,
                    "z", 0,
                    "time", ROTATION_EFFECT_MOVEMENT_SPEED,
                    "easetype", iTween.EaseType.linear,
                    "oncomplete", "OnRotationComplete"));

            while (this.IsRotating)
            {
                this.OnRotationInProgress(angle, ignoreMoves);
                yield return null;
            }

            if (withUpMovement)
            {
                this.IsMoving = true;
                iTween.MoveTo(
                    this.gameObject,
                    iTween.Hash(
                        "x", _originPosition.x,
                        "y", _originPosition.y,
                        "z", _originPosition.z,
                        "easetype", iTween.EaseType.linear,
                        "time", ROTATION_EFFECT_MOVEMENT_SPEED,
                        "oncomplete", "OnMovementComplete"));

                while (this.IsMoving)
                {
                    this._rotationEffectMovementOffset = this.gameObject.transform.position - this._originPosition;
                    this.OnMoving();
                    yield return null;
                }
            }

            this._rotationEffectMovementOffset = Vector3.zero;
            this.OnRotationEnd(angle, ignoreMoves);
        }

        protected virtual void OnMoving()
        {
            // empty
        }

        protected virtual void OnDeselectedByCode(valdetix.TouchManager.Selectable selectable)
        {
            MessengerGlobal<Unit>.Broadcast("HEXAGON_DESELECTED_BY_CODE", this);
            for (int i = 0; i < this.transform.childCount; i++)
            {
                if (this.transform.GetChild(i).name == "GOE_hexArrowedNeighbor")
                {
                    Destroy(this.transform.GetChild(i).gameObject);
                }
            }
        }

        protected virtual void OnRotationEnd(float angle, bool ignoreMoves)
        {
            // empty
        }

        protected virtual void OnRotationInProgress(float angle, bool ignoreMoved)
        {
            // empty
        }
        #endregion

        #region UNITY CALLS
        /// <summary>
        /// The Selectable component must be a Touches.Selectable; otherwise the as cast yields null
        /// and the handler wiring has nothing to act on.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (this._attachedUnits == null)
            {
                this._attachedUnits = new List<Unit>();
            }

            this.Selectable = this.GetComponent<valdetix.TouchManager.Selectable>() as global::Touches.Selectable;
            this.Selectable.SetOnSelectedHandler(this.OnSelected);
            this.Selectable.SetOnDeselectedHandler(this.OnDeselected);
            this.Selectable.SetOnDeselectedByCodeHandler(this.OnDeselectedByCode);
        }

        protected override void Start()
        {
            base.Start();

            this._originPosition = this.gameObject.transform.position;
            MessengerGlobal<Character>.AddListener("CHARACTER_SELECTED", this.CharacterSelectedEvent);
            MessengerGlobal<Character>.AddListener("CHARACTER_DESELECTED", this.CharacterDeselectedEvent);
            this._messagesRegistered = true;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (this._messagesRegistered)
            {
                MessengerGlobal<Character>.RemoveListener("CHARACTER_SELECTED", this.CharacterSelectedEvent);
                MessengerGlobal<Character>.RemoveListener("CHARACTER_DESELECTED", this.CharacterDeselectedEvent);
            }
        }

        /// <summary>
        /// Any character selection anywhere deselects this tile if it is selected. Subclasses
        /// extend this to hide their hints and arrows.
        /// </summary>
        protected virtual void CharacterSelectedEvent(Character character)
        {
            if (this.Selectable.IsSelected)
            {
                this.Selectable.Deselect();
            }
        }

        protected virtual void CharacterDeselectedEvent(Character character)
        {
            if (this.Selectable.IsSelected)
            {
                this.Selectable.Deselect();
            }
        }

        /// <summary>
        /// iTween calls these by the name given in "oncomplete" through Unity messaging, which also
        /// reaches private methods. Clearing the flags ends the coroutine's wait loops.
        /// </summary>
        protected override void OnMovementComplete()
        {
            this.IsMoving = false;
        }

        private void OnRotationComplete()
        {
            this.IsRotating = false;
        }

        /// <summary>
        /// Selects every tile reachable from hexagon and then prunes the selection. Barrier and
        /// dock tiles are deselected. Own detonators show their hint when the character carries a
        /// bomb. The source tile is deselected. If a character occupies the source, normal tiles
        /// holding a character of the same player are deselected. Deselected tiles remain in the
        /// returned list.
        /// </summary>
        public static List<Hexagon> HighlightPath(
            Hexagon hexagon,
            GameController gameController,
            Character selectedCharacter)
        {
            List<Hexagon> hexagons = new List<Hexagon>();

            HighlightAvailableNeighbors(hexagon, hexagon, ref hexagons);

            for (int i = 0; i < hexagons.Count; i++)
            {
                if (hexagons[i].Definition.HexagonType == HexagonType.BARRIER ||
                    hexagons[i].Definition.HexagonType == HexagonType.DOCK)
                {
                    hexagons[i].Selectable.Deselect();
                }

                if (hexagons[i].Definition.PlayerId == selectedCharacter.PlayerId &&
                    selectedCharacter.HasBomb &&
                    hexagons[i].Definition.HexagonType == HexagonType.DETONATOR)
                {
                    (hexagons[i] as HexDetonator).ShowFireParticles();
                }
            }

            hexagon.Selectable.Deselect();

            Character occupyingCharacter = hexagon.AttachedUnit<Character>();

            if (occupyingCharacter != null)
            {
                for (int i = 0; i < hexagons.Count; i++)
                {
                    if (hexagons[i].Definition.HexagonType != HexagonType.NORMAL)
                    {
                        continue;
                    }

                    Character avaliableHexCharacter = hexagons[i].AttachedUnit<Character>();
                    if (avaliableHexCharacter != null && avaliableHexCharacter.PlayerId == occupyingCharacter.PlayerId)
                    {
                        hexagons[i].Selectable.Deselect();
                    }
                }
            }


            return hexagons;
        }

        /// <summary>
        /// A depth-first walk that uses Selectable.IsSelected as the visited mark. Each unselected
        /// neighbor is selected and added, and the walk goes deeper only through arrows tiles. The
        /// source is not pre-selected, so it can be reached again through an arrows tile and end up
        /// in the list.
        /// </summary>
        public static void HighlightAvailableNeighbors(
            Hexagon rootSource, 
            Hexagon hexagon, 
            ref List<Hexagon> hexagons)
        {
            List<Hexagon> neighborsHexagons = hexagon.NeighborsForMove();

            for (int i = 0; i < neighborsHexagons.Count; i++)
            {
                if (neighborsHexagons[i].Selectable.IsSelected)
                {
                    continue;
                }
               
                neighborsHexagons[i].Selectable.Select();
                hexagons.Add(neighborsHexagons[i]);
                if (neighborsHexagons[i].Definition.HexagonType == HexagonType.ARROWS)
                {
                    Hexagon.HighlightAvailableNeighbors(rootSource, neighborsHexagons[i], ref hexagons);
                }
            }
        }
        #endregion UNITY CALLS

        /// <summary>
        /// A tile counts when any locator lies within half its visual width of its centre, for
        /// example within 1 unit for a tile 2 wide. The break adds each tile at most once, in the
        /// order of hexagons.
        /// </summary>
        public static List<Hexagon> FindNearestHexagons(List<Transform> locators, List<Hexagon> hexagons)
        {
            List<Hexagon> nearestHexagons = new List<Hexagon>();

            for (int i = 0; i < hexagons.Count; i++)
            {
                for (int j = 0; j < locators.Count; j++)
                {
                    float distance = Vector3.Distance(locators[j].transform.position, hexagons[i].transform.position);
                    if (distance < hexagons[i].Visual.renderer.bounds.size.x * 0.5f)
                    {
                        nearestHexagons.Add(hexagons[i]);
                        break;
                    }
                }
            }

            return nearestHexagons;
        }

        /// <summary>
        /// Measures screen distance through the game camera and returns the closest tile, or null
        /// for an empty list.
        /// </summary>
        public static Hexagon FindNearestHexagon(Vector2 screenPosition, List<Hexagon> hexagons)
        {
            Hexagon nearestHexagon = null;
            float nearestDistance = float.MaxValue;

            for (int i = 0; i < hexagons.Count; i++)
            {
                float distance = Vector2.Distance(
                    screenPosition,
                    GameController.GameCamera().WorldToScreenPoint(hexagons[i].transform.position));
                if (distance < nearestDistance)
                {
                    nearestHexagon = hexagons[i];
                    nearestDistance = distance;
                }
            }

            return nearestHexagon;
        }

        /// <summary>
        /// transform.position is a Vector3, so this call resolves to the world-position overload
        /// rather than the screen one.
        /// </summary>
        public static Hexagon FindNearestHexagon(Transform transform, List<Hexagon> hexagons)
        {
            return FindNearestHexagon(transform.position, hexagons);
        }

        /// <summary>
        /// Returns the first tile whose centre lies within half its visual width of position, which
        /// is not necessarily the closest. Returns null when no tile qualifies.
        /// </summary>
        public static Hexagon FindNearestHexagon(Vector3 position, List<Hexagon> hexagons)
        {
            Hexagon nearestHexagon = null;

            for (int i = 0; i < hexagons.Count; i++)
            {
                float distance = Vector3.Distance(
                    position,
                    hexagons[i].transform.position);
                if (distance < hexagons[i].Visual.renderer.bounds.size.x * 0.5f)
                {
                    nearestHexagon = hexagons[i];
                    break;
                }
            }

            return nearestHexagon;
        }
    }

    /// <summary>
    /// Per-tile serialized data. PlayerId defaults to -1 and is compared with player and character
    /// ids by HexDetonator and HighlightPath.
    /// </summary>
    [System.Serializable]
    public class HexagonDefinition
    {
        public Hexagon.HexagonType HexagonType;
        public bool IsSpawnPoint;

        public int PlayerId = -1;
    }
}
