/*
 * A rotatable arrow tile. Selecting it raises it by one unit, and while it is up, dragging turns
 * it by the pointer's angle around its screen position; releasing snaps the heading to the nearest
 * multiple of 60 degrees. Deselecting lowers it. On landing it shows path hints on the tiles it
 * leads to, and a turn that changed its line of direction can put it to sleep and count as a move.
 * Move targets come from locators in ArrowsNeighborsData whose bridge cells are free.
 * _selectionState follows DOWN, MOVING_UP, UP, MOVING_DOWN, with iTween completion callbacks
 * finishing each move.
 */
using UnityEngine;
using System.Collections.Generic;
using valdetix;
using Common;
using valdetix.TouchManager;
using System.Collections;
using UnityEngine.EventSystems;
using Units.Characters;
using Units.Collectables;
using Playground.Mechanisms;

namespace Playground.Hexagons {
    public class HexArrows : Hexagon {
        /// <summary>
        /// MOVING_UP and MOVING_DOWN cover the 0.15 s tweens; only UP accepts drag rotation, and
        /// only DOWN accepts a new rise.
        /// </summary>
        public enum SelectionState {
            MOVING_UP,
            UP,
            MOVING_DOWN,
            DOWN
        };

        /// <summary>
        /// HEXAGON_MOVED_DOWN marks every plain neighbor tile with both hints; CHARACTER_SELECTED
        /// marks only selected normal neighbors, and only with the travers hint.
        /// </summary>
        public enum ArrowedPathVisualReason {
            HEXAGON_MOVED_DOWN,
            CHARACTER_SELECTED
        }

        [System.Serializable]
        public class ArrowedNeighbor {
            public string Name;
            public Transform Locator;
            public List<Transform> Bridges;
        }

        public List<ArrowedNeighbor> ArrowsNeighborsData;

        /// <summary>
        /// Refetched from GameController each time ArrowsNeighborsHexagons is read.
        /// </summary>
        private List<Hexagon> _allHexagonScripts;
        private List<Hexagon> _arrowsNeighborsHexagons;

        [SerializeField] private GameObject _visualsContainer;
        [SerializeField] private ParticleSystem _sleepingParticles;
        [SerializeField] private GameObject _rotationEndDust;
        [SerializeField] private Animator _worldUIAnimator;
        [SerializeField] private GameObject _staticUIComponents;
        [SerializeField] private GameObject _originShadow;
        [SerializeField] private Animator _rotationHintAnimator;
        [SerializeField] private GameObject _arrowedNeighbor;

        private Vector3 _originVisualPosition;
        private Vector3 _originVisualEulers;

        [SerializeField] private int _forcedRotationAngle = -1;

        /// <summary>
        /// Both defaults are replaced from Config in Start.
        /// </summary>
        private bool _arrowsRotationCountedAsMove = true;
        private bool _sleepingModeEnabled = true;

        private SelectionState _selectionState = SelectionState.DOWN;
        /// <summary>
        /// Player changes left before waking; a value above zero means the tile is sleeping.
        /// </summary>
        private int _sleepingRounds;
        /// <summary>
        /// Set when a counted turn ends, and consumed by the next ProcessPlayerChange.
        /// </summary>
        private bool _markedForSleeping;
        /// <summary>
        /// Keeps the path-hint coroutine from running twice. It is cleared on deselect and whenever
        /// any arrow tile broadcasts HEX_ARROW_MOVE_DOWN.
        /// </summary>
        private bool _arrowedTraversHintShowed;

        /// <summary>
        /// Drag state in screen space, built again on the first drag update after each
        /// RotationStart.
        /// </summary>
        class RotationInfo {
            public Vector3 OriginRotation;
            public Vector3 StartingRotation;
            public GameObject SelectedObject;
            public Vector2 ObjectPosition;
            public Vector2 PointerStartPosition;
            public Vector2 PointerActualPosition;
            private Camera _camera;

            /// <summary>
            /// Clockwise angle in degrees, from 0 up to 360, between the start and current pointer
            /// directions around the tile's screen point. Atan2(x, y) measures from the up axis, so
            /// a start straight above and a current point to the right gives 0 and 90 degrees, a
            /// result of 90; a current point to the left gives -90, which becomes 270.
            /// </summary>
            public float Angle() {
                Vector2 v1 = PointerStartPosition - ObjectPosition;
                Vector2 v2 = PointerActualPosition - ObjectPosition;
                float angle = Mathf.Atan2(v2.x, v2.y) - Mathf.Atan2(v1.x, v1.y);

                if (angle < 0) angle += 2 * Mathf.PI;
                angle *= Mathf.Rad2Deg;

                return angle;
            }

            public void Update(PointerEventData data) {
                PointerActualPosition = data.position;
            }

            public void Reset(PointerEventData data, GameObject hexArrow) {
                // With no selected object, SelectedObject stays null, so RotationUpdate tries
                // Reset again on the next drag event.
                if (data.selectedObject == null)
                    return;

                StartingRotation = hexArrow.transform.eulerAngles;

                SelectedObject = data.selectedObject;
                ObjectPosition = (Vector2)Common.GameController.Get().MainCamera.WorldToScreenPoint(SelectedObject.transform.position);
                PointerStartPosition = data.position;
                PointerActualPosition = data.position;
            }
        }

        private RotationInfo _rotationInfo;

        /// <summary>
        /// Each read fetches every hexagon and rebuilds the neighbor list, so the result reflects
        /// the current board and heading.
        /// </summary>
        public List<Hexagon> ArrowsNeighborsHexagons {
            get {
                GetAllHexagons();
                FindArrowsNeighbors(_allHexagonScripts);
                return _arrowsNeighborsHexagons;
            }
        }

        public SelectionState GetSelectionState { get { return _selectionState; } }
        public bool IsSleeping { get { return _sleepingRounds > 0; } }

        public int ForcedRotationAngle {
            get { return _forcedRotationAngle; }
        }

        public override bool AttachUnit(Units.Unit unit) {
            return base.AttachUnit(unit);
        }

        public void ShowArrowedNeighbor()
        {
            _arrowedNeighbor.SetActive(true);
        }

        /// <summary>
        /// Clearing SelectedObject makes the next RotationUpdate call Reset and capture fresh start
        /// positions.
        /// </summary>
        public void RotationStart(BaseEventData data) {
            _rotationInfo.SelectedObject = null;
            _rotationInfo.StartingRotation = transform.eulerAngles;
        }

        public void RotationEnd(BaseEventData data) {
            Vector3 angles = gameObject.transform.eulerAngles;
            // Snaps to the nearest 60 degrees. For example, y = 95 gives modulo 35 and correction
            // +25, ending at 120; y = 80 gives modulo 20 and correction -20, ending at 60.
            float modulo = angles.y % 60.0f;
            float correction = (modulo > 30.0f) ? (60.0f - modulo) : -modulo;

            Rotate(correction, false, false);

            if (_rotationInfo.StartingRotation == transform.eulerAngles && _selectionState == SelectionState.UP) {
                bool pushEffect = false;

                for (int i = 0; i < _visualsContainer.transform.childCount; i++) {
                    if (_visualsContainer.transform.GetChild(i).name.IndexOf("GOE_push") != -1) {
                        pushEffect = true;
                        break;
                    }
                }
                
                if( !pushEffect )
                {
                }
            }

            UpdateShadow();
        }

        public void RotationUpdate(BaseEventData data) {
            // Drags are ignored unless the tile is fully raised.
            if (_selectionState != SelectionState.UP)
                return;

            var pointerData = data as PointerEventData;

            if (_rotationInfo.SelectedObject == null)
                _rotationInfo.Reset(pointerData, gameObject);

            _rotationInfo.Update(pointerData);

            float angle = _rotationInfo.Angle();
            // The heading is set from StartingRotation plus the total angle since the drag began,
            // rather than added frame by frame, so no error builds up.
            transform.eulerAngles = new Vector3(_rotationInfo.StartingRotation.x, _rotationInfo.StartingRotation.y + angle, _rotationInfo.StartingRotation.z);

            UpdateStaticComponentsRotation();
            UpdateShadow();
        }

        /// <summary>
        /// Returns a new list, so callers may change it without touching the cached neighbors.
        /// </summary>
        public override List<Hexagon> NeighborsForMove() {
            List<Hexagon> frontNeighbors = new List<Hexagon>();

            for (int i = 0; i < ArrowsNeighborsHexagons.Count; i++) {
                frontNeighbors.Add(ArrowsNeighborsHexagons[i]);
            }

            return frontNeighbors;
        }

        public void MarkForSleep() {
            _markedForSleeping = true;
        }

        /// <summary>
        /// A tile marked during this turn falls asleep at the next player change; a sleeping tile
        /// counts down and wakes when the count reaches zero.
        /// </summary>
        public override void ProcessPlayerChange() {
            if (_markedForSleeping) {
                Sleep();
            }
            else if (_sleepingRounds > 0) {
                _sleepingRounds--;
                if (_sleepingRounds == 0)
                    WakeUp();
            }
        }

        public void ShowArrowedPath( ArrowedPathVisualReason reason ) {
            StartForkCoroutine(CreateArrowedNeighborsVisualCoroutine(reason));
        }

        /// <summary>
        /// A mechanism has moved the tile, so the rest positions used by the rise, the lowering and
        /// the shadow are recorded again before neighbors are recomputed.
        /// </summary>
        public override void OnMechanismEnd(Mechanism mechanism) {
            _originVisualPosition = Visual.transform.position;
            OriginPosition = gameObject.transform.position;

            FindNeighbors();
        }

        /// <summary>
        /// Appends to both lists without clearing them. Targets that are missing or are docks are
        /// skipped, and "1x" in the name sorts a target as near.
        /// </summary>
        public void IdentifyArrowedNeighbors(ref List<Hexagon> nearest, ref List<Hexagon> farest)
        {
            for (int i = 0; i < ArrowsNeighborsData.Count; i++)
            {
                Hexagon hex = Hexagon.FindNearestHexagon(ArrowsNeighborsData[i].Locator, ArrowsNeighborsHexagons);
                if (hex == null || hex.Definition.HexagonType == HexagonType.DOCK)
                    continue;

                if (ArrowsNeighborsData[i].Name.IndexOf("1x") != -1)
                    nearest.Add(hex);
                else
                    farest.Add(hex);
            }
        }



        protected override void Start() {
            base.Start();

            // Must exist before any drag callback or MoveUp, since both use it without a null
            // check.
            _rotationInfo = new RotationInfo();
            
            UpdateStaticComponentsRotation();

            _sleepingParticles.Stop();
            
            // Manual rotation can be turned off in Config, which disables selecting the tile.
            Selectable.Disabled = Common.Config.Instance.ArrowsManualRotationEnabled == false;
            _arrowsRotationCountedAsMove = Common.Config.Instance.ArrowsRotationCountedAsMove;
            _sleepingModeEnabled = Common.Config.Instance.ArrowsSleepingModeEnabled;

            Selectable.TouchManagerIgnored = false;
            
            // Every arrow tile hears every lowering, including its own, and this resets each one's
            // hint flag.
            MessengerGlobal<HexArrows>.AddListener("HEX_ARROW_MOVE_DOWN", HexMovementDownFinished);
            
            _arrowedNeighbor.SetActive(false);
            
        }

        protected override void OnDestroy() {
             base.OnDestroy();
             MessengerGlobal<HexArrows>.RemoveListener("HEX_ARROW_MOVE_DOWN", HexMovementDownFinished);
        }

        protected override void OnSelected(Selectable selectable) {
            // Refused while another arrow tile is up or with 1.5 s or less left; the tile then
            // stays down.
            if (GameController.Get().SomeArrowIsUp || GameController.Get().RemainingTime() <= 1.5f)
                return;

            GameController.Get().Playground.DeselectAllHexagons();
            GameController.Get().Playground.DeselectAllCharacters();

            MoveUp();
            MessengerGlobal<UnityEngine.GameObject>.Broadcast("SHOW_UI_ARROWS", gameObject); 
        }

        protected override void OnDeselected(Selectable selectable) {
            MoveDown(false);
            MessengerGlobal<UnityEngine.GameObject>.Broadcast("HIDE_UI_ARROWS", gameObject);
            
            _arrowedTraversHintShowed = false;
        }

        /// <summary>
        /// A lowering requested by code hides this tile's neighbor marker. MoveDown then lowers the
        /// tile only if it is fully up.
        /// </summary>
        protected override void OnDeselectedByCode(Selectable selectable)
        {
            _arrowedTraversHintShowed = false;
            _arrowedNeighbor.SetActive(false);
            
            MoveDown(true);
            MessengerGlobal<UnityEngine.GameObject>.Broadcast("HIDE_UI_ARROWS", gameObject);
        }

        protected override void OnRotationInProgress(float angle, bool ignoreMoves) {
            base.OnRotationInProgress(angle, ignoreMoves);

            UpdateStaticComponentsRotation();

            UpdateShadow();
        }

        /// <summary>
        /// A new heading moves the locators over different cells, so the move targets are rebuilt.
        /// </summary>
        protected override void OnRotationEnd(float angle, bool ignoreMoves) {
            base.OnRotationEnd(angle, ignoreMoves);

            UpdateStaticComponentsRotation();

            GetAllHexagons();
            FindArrowsNeighbors(_allHexagonScripts);
        }

        protected void StartDustParticles() {
            // The dust is placed on the ground under the tile and destroyed after 2 seconds.
            var go = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Particles/ArrowDust"));
            go.transform.position = new Vector3(transform.position.x, 0f, transform.position.z);
            go.GetComponentInChildren<ParticleSystem>().Play();

            StartForkCoroutine(Units.Unit.DelayedDestroyCoroutine(2f, go));
        }

        protected override void OnMoving() {
        }

        protected override void OnHighlightEnabled(Selectable selectable, bool enabled) {
            if (enabled) {
                SetMaterialForHighlightObjects(MaterialHighlight);

                if (!selectable.IsSelected)
                {
                    ShowArrowedPath(ArrowedPathVisualReason.CHARACTER_SELECTED);
                }
            }
            else
                SetMaterialForHighlightObjects(MaterialNormal);


        }

        private void UpdateStaticComponentsRotation() {
            // Keeps the flat UI facing up in world space, whatever the tile's heading.
            _staticUIComponents.transform.eulerAngles = new Vector3(90f, 0f, 0f);
            _rotationHintAnimator.gameObject.transform.rotation = Quaternion.identity;
        }

        private void HexMovementDownFinished(Hexagon hexagon) {
            _arrowedTraversHintShowed = false;
        }

        /// <summary>
        /// Reuses or creates the list, then replaces it with the nearest hexagons to each passing
        /// locator. With no ArrowsNeighborsData entries, it stays empty.
        /// </summary>
        private void FindArrowsNeighbors(List<Hexagon> hexagons) {
            if (_arrowsNeighborsHexagons != null)
                _arrowsNeighborsHexagons.Clear();
            else
                _arrowsNeighborsHexagons = new List<Hexagon>();

            if (ArrowsNeighborsData.Count > 0) {
                List<Transform> transforms = new List<Transform>();

                for (int i = 0; i < ArrowsNeighborsData.Count; i++) {
                    if (ArrowsNeighborsData[i].Bridges.Count == 0
                      || BridgesTest(ArrowsNeighborsData[i].Bridges, hexagons)) {
                        transforms.Add(ArrowsNeighborsData[i].Locator);
                    }
                }

                _arrowsNeighborsHexagons = Hexagon.FindNearestHexagons(transforms, hexagons);
            }
        }

        /// <summary>
        /// A target is blocked if any bridge cell is missing, is a detonator, holds a bomb or
        /// character, or is a barrier or portal. Every bridge cell must pass.
        /// </summary>
        private bool BridgesTest(List<Transform> bridges, List<Hexagon> hexagons) {
            for (int i = 0; i < bridges.Count; i++) {
                Hexagon hexSelectablePair = Hexagon.FindNearestHexagon(bridges[i], hexagons);
                if (hexSelectablePair == null)
                    return false;

                if (hexSelectablePair.Definition.HexagonType == HexagonType.DETONATOR)
                    return false;

                Bomb bomb = hexSelectablePair.AttachedUnit<Bomb>();
                Character character = hexSelectablePair.AttachedUnit<Character>();

                if (bomb != null || character != null)
                    return false;

                if (IsKindOf<HexBarrier>(hexSelectablePair) || IsKindOf<HexPortal>(hexSelectablePair))
                    return false;
            }

            return true;
        }

        private List<Hexagon> GetAllHexagons() {
            _allHexagonScripts = GameController.HexagonScripts();
            return _allHexagonScripts;
        }

        private void MoveUp() {
            // Rises only from DOWN, so repeated selections during a tween are ignored.
            if (_selectionState != SelectionState.DOWN)
                return;

            IsMoving = true;
            _selectionState = SelectionState.MOVING_UP;
            _worldUIAnimator.SetTrigger("Show");
            _rotationHintAnimator.SetTrigger("Show");
            _rotationHintAnimator.gameObject.transform.rotation = Quaternion.identity;

            GameCtrl.Push(new Actions.StartSfx("HexArrows_MoveUp_Start"));

            // MovementDownFinished compares against this heading to decide whether the turn
            // counts.
            _rotationInfo.OriginRotation = transform.eulerAngles;

            // The resting pose is captured before the rise, so the shadow marks where the tile
            // sat.
            _originVisualPosition = Visual.transform.position;
            _originVisualEulers = Visual.transform.eulerAngles;

            _originShadow.SetActive(true);

            // iTween calls MovementUpFinished by name on this object when the 0.15 s rise
            // completes.
            iTween.MoveTo(gameObject, iTween.Hash("x", OriginPosition.x, "y", OriginPosition.y + 1f, "z", OriginPosition.z, "easetype", iTween.EaseType.linear, "time", .15f, "oncomplete", "MovementUpFinished"));
            MessengerGlobal<HexArrows>.Broadcast("HEX_ARROW_MOVE_UP", this);

            // While IsMoving is true, the coroutine keeps the shadow on the recorded resting pose
            // each frame.
            StartForkCoroutine(UpdateShadowCoroutine());
        }

        private void MoveDown(bool deselectedByCode) {
            // A lower done from code is skipped unless the tile is fully up; a user deselect
            // lowers it unless it never rose (a refused lift still leaves it selected).
            if (_selectionState != SelectionState.UP && deselectedByCode)
                return;
            if (_selectionState == SelectionState.DOWN && !IsMoving)
                return;

            IsMoving = true;
            _selectionState = SelectionState.MOVING_DOWN;
            _worldUIAnimator.SetTrigger("Hide");
            _rotationHintAnimator.SetTrigger("Hide");

            GameCtrl.Push(new Actions.StartSfx("HexArrows_MoveDown_Start"));

            // Returns to OriginPosition, which OnMechanismEnd updates after a mechanism moves the
            // tile.
            iTween.MoveTo(gameObject, iTween.Hash("x", OriginPosition.x, "y", OriginPosition.y, "z", OriginPosition.z, "easetype", iTween.EaseType.linear, "time", .15f, "oncomplete", "MovementDownFinished"));

            StartForkCoroutine(UpdateShadowCoroutine());
        }

        private void MovementUpFinished() {
            IsMoving = false;
            _selectionState = SelectionState.UP;

            UpdateShadow();
        }

        private void MovementDownFinished() {
            IsMoving = false;
            _selectionState = SelectionState.DOWN;

            // Dust, shadow removal and path hints happen only once the tile has fully landed.
            StartDustParticles();
            _originShadow.SetActive(false);
            
            ShowArrowedPath(ArrowedPathVisualReason.HEXAGON_MOVED_DOWN);
            
            // Sent after the path hint is requested, so the flag reset it causes on every arrow
            // tile lets later requests show hints again.
            MessengerGlobal<HexArrows>.Broadcast("HEX_ARROW_MOVE_DOWN", this);

            // A turn counts only when the new heading is neither the old one nor the old one ±180
            // degrees, since a tile turned half way points along the same line. For example, 0 to
            // 180 is not counted, while 0 to 120 is; headings are compared modulo 360.
            if (Mathf.RoundToInt(_rotationInfo.OriginRotation.y - transform.eulerAngles.y) % 180 != 0) {
                if (_sleepingModeEnabled)
                    _markedForSleeping = true;
                if( _arrowsRotationCountedAsMove )
                    GameCtrl.Push(new Actions.PlayersCtrlProcessMove());
            }
        }

        private IEnumerator CreateArrowedNeighborsVisualCoroutine(ArrowedPathVisualReason reason) {
            // The flag is set before neighboring arrow tiles are asked to pass the request on, so
            // a chain of arrow tiles that leads back to this one stops here.
            if (_arrowedTraversHintShowed)
                yield break;
            
            _arrowedTraversHintShowed = true;

            if( reason == ArrowedPathVisualReason.HEXAGON_MOVED_DOWN )
            {
                ShowArrowedNeighbor();
            }

            List<Hexagon> nearestNeighbors = new List<Hexagon>();
            List<Hexagon> farestNeighbors = new List<Hexagon>();


            for (int i = 0; i < ArrowsNeighborsData.Count; i++) {
                Hexagon hex = Hexagon.FindNearestHexagon(ArrowsNeighborsData[i].Locator, ArrowsNeighborsHexagons);
                if (hex == null || hex.Definition.HexagonType == HexagonType.DOCK)
                    continue;

                // An arrow tile neighbor is not marked; it passes the request on to its own
                // targets.
                if( hex.Definition.HexagonType == HexagonType.ARROWS )
                {
                    (hex as HexArrows).ShowArrowedPath(reason);
                }
                else
                {
                    if (ArrowsNeighborsData[i].Name.IndexOf("1x") != -1)
                        nearestNeighbors.Add(hex);
                    else
                        farestNeighbors.Add(hex);
                }
            }

            // Marking waits until the end of the current frame.
            yield return new WaitForEndOfFrame();

            for (int i = 0; i < nearestNeighbors.Count; i++) {
                if (reason == ArrowedPathVisualReason.HEXAGON_MOVED_DOWN)
                {
                    HexNormal hex = nearestNeighbors[i] as HexNormal;
                    if (hex != null)
                    {
                        hex.ShowArrowedTravers(this);
                        hex.ShowArrowedNeighbor();
                    }
                }
                else if (nearestNeighbors[i].Definition.HexagonType == HexagonType.NORMAL && nearestNeighbors[i].Selectable.IsSelected)
                {
                    HexNormal hex = nearestNeighbors[i] as HexNormal;
                    if( hex != null )
                        hex.ShowArrowedTravers(this); 
                }
            }

            for (int i = 0; i < farestNeighbors.Count; i++) {
                if (reason == ArrowedPathVisualReason.HEXAGON_MOVED_DOWN)
                {
                    HexNormal hex = farestNeighbors[i] as HexNormal;
                    if (hex != null)
                    {
                        hex.ShowArrowedTravers(this);
                        hex.ShowArrowedNeighbor();
                    }
                }
                else if (farestNeighbors[i].Definition.HexagonType == HexagonType.NORMAL && farestNeighbors[i].Selectable.IsSelected)
                {
                    HexNormal hex = farestNeighbors[i] as HexNormal;
                    if (hex != null)
                        hex.ShowArrowedTravers(this);
                }
            }
        }

        private IEnumerator UpdateShadowCoroutine() {
            while (IsMoving) {
                UpdateShadow();
                yield return null;
            }
        }

        private bool IsKindOf<T>(valdetix.MonoBehaviourExtend monoBehaviour) where T : valdetix.MonoBehaviourExtend {
            // Relies on Unity's object-to-bool conversion, which is false when the cast yields
            // null or the object has been destroyed.
            return (monoBehaviour as T) ? true : false;
        }

        private void UpdateShadow() {
            // Pins the shadow to the pose recorded in MoveUp or OnMechanismEnd, so it stays put
            // while the tile rises or turns.
            _originShadow.transform.position = _originVisualPosition;
            _originShadow.transform.eulerAngles = _originVisualEulers;


        }

        private void Sleep() {
            _sleepingParticles.Play();

            // The tile sleeps for one full round: one player change per other player. For example,
            // with 3 players it stays disabled for 2 changes. With one player the count is 0, so
            // it wakes at once.
            _sleepingRounds = Common.GameController.Get().PlayersController.Players.Count - 1;
            _markedForSleeping = false;

            // A disabled selectable stops the tile from being picked while it sleeps.
            Selectable.Disabled = true;
            if (_sleepingRounds == 0)
                WakeUp();
        }

        private void WakeUp() {
            _sleepingParticles.Stop();

            // Re-enables selection even if Config had disabled manual rotation in Start.
            Selectable.Disabled = false;
        }
    }
}
