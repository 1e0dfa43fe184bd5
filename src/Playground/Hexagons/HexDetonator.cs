/*
 * Runs a detonator tile's catapult shot at its castle. SetAsBombed takes the character's bomb,
 * pauses the game timer, broadcasts the fire start, spawns a flying bomb at the snap point and
 * triggers the "Fire" animation. Update then watches the x scale of the notification transform.
 * Once that passes 1, it launches the bomb at the castle. BombFlyingCoroutine waits for the flight
 * and the castle fade, unpauses the timer, broadcasts the end and a score for the tile's owner,
 * and pushes move processing. _bombReleased, _flyingBomb and _bombingCharacter carry one shot
 * between these steps.
 */
namespace Playground.Hexagons
{
    using System.Collections.Generic;
    using Common;
    using Touches;
    using UnityEngine;
    using Units;
    using Units.Characters;
    using Units.Collectables;

    public class HexDetonator : Hexagon
    {
        [SerializeField] private GameObject _hexColored;
        [SerializeField] private List<GameObject> _coloredObjects;
        [SerializeField] private List<ParticleSystem> _explosionParticles;
        [SerializeField] private List<ParticleSystem> _fireParticles;
        [SerializeField] private ParticleSystem _placeBombHintParticles;
        [SerializeField] private Transform _bombSnapPosition;
        /// <summary>
        /// Its localScale.x is the release signal that Update reads every frame, through
        /// AnmNotificationValue.
        /// </summary>
        [SerializeField] private Transform _anmNotification;
        [SerializeField] private Castle _castle;
        [SerializeField] private int _cameraSequenceId;
        [SerializeField] private GameObject _visualHintForDetonate;

        private FlyingBomb _flyingBomb;
        /// <summary>
        /// Set to false by SetAsBombed and to true by Update at launch. This makes the launch
        /// happen once per shot even while the signal stays above 1.
        /// </summary>
        private bool _bombReleased;
        /// <summary>
        /// The character that delivered the bomb. It is kept until BombFlyingCoroutine plays its
        /// turn animation, then cleared.
        /// </summary>
        private Character _bombingCharacter;
        private GameController _gameController;

        #region Accessors

        public Castle TargetCastle
        {
            get
            {
                return _castle;
            }
        }

        public float AnmNotificationValue
        {
            get
            {
                return _anmNotification.localScale.x;
            }
        }

        public int CameraSequenceId
        {
            get
            {
                return _cameraSequenceId;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Points the "Catapult" child under "VisualContainer" at the castle by setting its forward
        /// to the vector between them. Both names must exist, since a failed Find leaves nothing to
        /// access. The method does nothing when no castle is set.
        /// </summary>
        public void RotateToCastle()
        {
            if (_castle == null)
            {
                return;
            }

            GameObject visualContainer = this.gameObject.transform.Find("VisualContainer").gameObject;
            GameObject catapult = visualContainer.transform.Find("Catapult").gameObject;
            catapult.transform.forward = _castle.transform.position - catapult.transform.position;
        }

        public void ShowFireParticles()
        {
            _placeBombHintParticles.Play();
        }

        /// <summary>
        /// Shows the hint only when the player whose turn it is owns this tile and is not AI.
        /// ShowVisualHintForBombNeeded applies the same test to the same object.
        /// </summary>
        public void ShowVisualHintForDetonate()
        {
            Common.PlayersController.Player player = Common.GameController.Get().PlayersController.GetActualPlayer;

            if (player.Id == Definition.PlayerId && !player.IsAI && _visualHintForDetonate != null)
            {
                this._visualHintForDetonate.SetActive(true);
            }
        }

        public void ShowVisualHintForBombNeeded()
        {
            Common.PlayersController.Player player = Common.GameController.Get().PlayersController.GetActualPlayer;

            if (player.Id == Definition.PlayerId && !player.IsAI && this._visualHintForDetonate != null)
            {
                _visualHintForDetonate.SetActive(true);
            }
        }

        /// <summary>
        /// The order of steps matters. The bomb leaves the character's hands before its object is
        /// destroyed. The timer stays paused until BombFlyingCoroutine unpauses it. _bombReleased
        /// is reset just before the "Fire" trigger, so Update waits for this shot's signal.
        /// </summary>
        public void SetAsBombed(Character character, Bomb bomb)
        {
            this._bombingCharacter = character;
            bomb.RemoveFromHands();
            Destroy(bomb.gameObject);
            this.GameController().PauseTimer();

            MessengerGlobal<HexDetonator>.Broadcast("HEX_DETONATOR_FIRE_START", this);

            //Explosions and fire
            for (int i = 0; i < this._explosionParticles.Count; i++)
            {
                this._explosionParticles[i].Play();
            }

            this.CreateFlyingBomb();

            _bombReleased = false;
            this.UnitAnimator.SetTrigger("Fire");
        }

        #endregion

        #region Selection
        /// <summary>
        /// Both deselect handlers hide the hint and stop the hint particles, whether selection is
        /// lost by touch or by code.
        /// </summary>
        protected override void OnDeselected(valdetix.TouchManager.Selectable selectable)
        {
            this.HideVisualHintForDetonate();
            this._placeBombHintParticles.Stop();
        }

        protected override void OnDeselectedByCode(valdetix.TouchManager.Selectable selectable)
        {
            this.HideVisualHintForDetonate();
            this._placeBombHintParticles.Stop();
        }

        /// <summary>
        /// The base deselection runs first. The hint is hidden only when the character belongs to
        /// this tile's owner and is human.
        /// </summary>
        protected override void CharacterDeselectedEvent(Character character)
        {
            base.CharacterDeselectedEvent(character);

            if (character.PlayerId == Definition.PlayerId && !character.IsAI && this._visualHintForDetonate != null)
            {
                this._visualHintForDetonate.SetActive(false);
            }
        }
        #endregion

        #region UNITY CALLS

        /// <summary>
        /// This dereferences _visualHintForDetonate without the null check used elsewhere, so the
        /// field must be assigned.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            Selectable.TouchManagerIgnored = true;
            this._visualHintForDetonate.SetActive(false);
        }

        #endregion

        private GameController GameController()
        {
            if (this._gameController == null)
            {
                this._gameController = Common.GameController.Get();
            }

            return this._gameController;
        }

        private void HideVisualHintForDetonate()
        {
            Common.PlayersController.Player player = Common.GameController.Get().PlayersController.GetActualPlayer;

            if (player.Id == Definition.PlayerId && !player.IsAI && this._visualHintForDetonate != null)
            {
                _visualHintForDetonate.SetActive(false);
            }
        }

        /// <summary>
        /// Moves the camera to this tile's catapult sequence and waits until the camera controller
        /// reports nothing in progress. It then arms and triggers the shot the same way SetAsBombed
        /// ends.
        /// </summary>
        private System.Collections.IEnumerator StartFireCoroutine()
        {
            //Camera
            valdetix.GameCtrl.Push(new Actions.MoveCam("GoToCatapult_" + this.CameraSequenceId, false, true));

            while (this.GameController().CamCtrl.InProgress)
            {
                yield return null;
            }

            _bombReleased = false;
            this.UnitAnimator.SetTrigger("Fire");
        }

        /// <summary>
        /// Launching reparents the bomb under "GObjects/Bombs" so that it stops following the
        /// catapult. It then starts the flight, the watcher coroutine, the fire particles and the
        /// attack camera. This relies on the signal staying at or below 1 until SetAsBombed has
        /// created a bomb.
        /// </summary>
        private void Update()
        {
            if (!this._bombReleased && this.AnmNotificationValue > 1f)
            {
                valdetix.GameCtrl.Push(new Actions.StartSfx("Mortar_Shot"));
                this._flyingBomb.transform.parent = GameObject.Find("GObjects/Bombs").transform;
                this._flyingBomb.StartFlying(this._castle);
                this.StartForkCoroutine(this.BombFlyingCoroutine());
                _bombReleased = true;

                for (int i = 0; i < this._fireParticles.Count; i++)
                {
                    this._fireParticles[i].Play();
                }

                valdetix.GameCtrl.Push(new Actions.MoveCam("Attack_" + this.CameraSequenceId, false, true));
            }
        }

        private System.Collections.IEnumerator ShotSfxCoroutine()
        {
            yield return new WaitForSeconds(0f);

            valdetix.GameCtrl.Push(new Actions.StartSfx("Mortar_Shot"));
        }

        /// <summary>
        /// Finishes the shot in order: wait for the flight, destroy the bomb, wait for the castle
        /// fade, turn the bomber to the camera if a trigger name exists, then unpause and
        /// broadcast. _bombingCharacter must have been set by SetAsBombed.
        /// </summary>
        private System.Collections.IEnumerator BombFlyingCoroutine()
        {
            while (this._flyingBomb.IsFlying)
            {
                yield return null;
            }

            Destroy(this._flyingBomb.gameObject);
            this._flyingBomb = null;
            while (this._castle.FadeOutInProgress)
            {
                yield return null;
            }

            string animationTriggerName = Character.GetAnimationTriggerName(this._bombingCharacter, new Vector3(0, 0, 1)).TurnToCam;
            if (animationTriggerName != string.Empty)
            {
                this._bombingCharacter.SetUnitAnimationTrigger(animationTriggerName, false);
            }

            this._bombingCharacter = null;
            this.GameController().UnpauseTimer();
            MessengerGlobal<HexDetonator>.Broadcast("HEX_DETONATOR_FIRE_END", this);
            MessengerGlobal<int>.Broadcast("INGAME_PLAYER_SCORED", Definition.PlayerId);
            valdetix.GameCtrl.Push(new Actions.PlayersCtrlProcessMove());
        }

        /// <summary>
        /// Spawns the bomb for this tile's owner at zero local offset under the snap point, so that
        /// it moves with the catapult until Update detaches it.
        /// </summary>
        private void CreateFlyingBomb()
        {
            GameObject flyingBomb = Instantiate("Prefabs/Units/Collectables/FlyingBomb");
            this._flyingBomb = flyingBomb.GetComponent<FlyingBomb>();
            this._flyingBomb.ExternalInit(Definition.PlayerId);
            flyingBomb.transform.parent = this._bombSnapPosition.transform;
            flyingBomb.transform.localPosition = Vector3.zero;
        }
    }
}
