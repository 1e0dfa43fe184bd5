/*
 * Drives one player's character piece on a hexagon board. It picks direction-dependent animation
 * triggers, swaps weapon models and their per-player materials, carries at most one bomb and holds
 * a shield. It runs jump, attack, death-and-respawn and castle run-out sequences as coroutines
 * that poll the Animator's base-layer state. Global messenger events, registered in Start and
 * removed in OnDestroy, tie characters together for selection, highlighting, turn changes and
 * customization. Update plays random idles on a timer, and jumps end through iTween oncomplete
 * callbacks named by string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using valdetix.Sys;
using valdetix.TouchManager;
using Common;
using static Common.PlayersController;
using Actions;
using Effects;
using Playground;
using Playground.Hexagons;
using Touches;
using UnityEngine;
using Units.Collectables;
using Random = UnityEngine.Random;
using GOE;
using valdetix;

namespace Units.Characters
{
    public class Character : Unit
    {
        /// <summary>
        /// Result of GetAnimationTriggerName: the angle in degrees from the character's forward to
        /// a direction, plus the move, turn and attack trigger names for that sector; HasBomb
        /// decides whether WithBomb is appended to the move and turn names.
        /// </summary>
        public class MovementDirectionData
        {
            public float Angle;
            public bool HasBomb;
            public string MovementNormal;
            /// <summary>
            /// Empty when the direction lies within 30 degrees of forward, meaning no turn is
            /// needed.
            /// </summary>
            public string TurnToCam;
            /// <summary>
            /// Never gets the WithBomb suffix, unlike MovementNormal and TurnToCam.
            /// </summary>
            public string Attack;
        }

        /// <summary>
        /// Chooses how MoveToDock travels: POWERUP_ROCKET jumps back in an arc, any other value
        /// moves through Unit's hexagon move.
        /// </summary>
        public enum DockingReason
        {
            UNDEFINED,
            POWERUP_ROCKET
        }

		/// <summary>
		/// Full shield charge. ActivateShield refills to this, and PlayerChanged drains this whole
		/// amount when the owner's turn begins, so a shield lasts until then.
		/// </summary>
		private const float SHIELD_ENERGY_MAX							= 100;
	
		/// <summary>
		/// Threshold for the x scale of _anmNotification at which StartAttackCoroutine treats the
		/// attack as having landed.
		/// </summary>
		public const float ANM_NOTIFICATION_GENERIC						= 2.0f;
		
		public const string ANM_TRIGGER_MOVE_FORWARD_NORMAL				= "ForwardNormal";
		public const string ANM_TRIGGER_MOVE_FORWARD_RIGHT				= "ForwardRight";
		public const string ANM_TRIGGER_MOVE_FORWARD_LEFT				= "ForwardLeft";
		
		public const string ANM_TRIGGER_MOVE_BACKWARD_NORMAL			= "BackwardNormal";
		public const string ANM_TRIGGER_MOVE_BACKWARD_RIGHT				= "BackwardRight";
		public const string ANM_TRIGGER_MOVE_BACKWARD_LEFT				= "BackwardLeft";
		
		/// <summary>
		/// Each WithBomb name equals its plain name plus the suffix IdentifyMovementDirection
		/// appends, so the two lists must stay in step.
		/// </summary>
		public const string ANM_TRIGGER_MOVE_FORWARD_NORMAL_WITH_BOMB	= "ForwardNormalWithBomb";
		public const string ANM_TRIGGER_MOVE_FORWARD_RIGHT_WITH_BOMB	= "ForwardRightWithBomb";
		public const string ANM_TRIGGER_MOVE_FORWARD_LEFT_WITH_BOMB		= "ForwardLeftWithBomb";
		
		public const string ANM_TRIGGER_MOVE_BACKWARD_NORMAL_WITH_BOMB	= "BackwardNormalWithBomb";
		public const string ANM_TRIGGER_MOVE_BACKWARD_RIGHT_WITH_BOMB	= "BackwardRightWithBomb";
		public const string ANM_TRIGGER_MOVE_BACKWARD_LEFT_WITH_BOMB	= "BackwardLeftWithBomb";
		
		public const string ANM_TRIGGER_TURN_FORWARD_RIGHT				= "TurnForwardRight";
		public const string ANM_TRIGGER_TURN_FORWARD_LEFT				= "TurnForwardLeft";
		
		public const string ANM_TRIGGER_TURN_BACKWARD_NORMAL			= "TurnBackwardNormal";
		public const string ANM_TRIGGER_TURN_BACKWARD_RIGHT				= "TurnBackwardRight";
		public const string ANM_TRIGGER_TURN_BACKWARD_LEFT				= "TurnBackwardLeft";
		
		public const string ANM_TRIGGER_ATTACK_FORWARD_NORMAL			= "AttackForwardNormal";
		public const string ANM_TRIGGER_ATTACK_FORWARD_RIGHT			= "AttackForwardRight";
		public const string ANM_TRIGGER_ATTACK_FORWARD_LEFT				= "AttackForwardLeft";
		
		public const string ANM_TRIGGER_ATTACK_BACKWARD_NORMAL			= "AttackBackwardNormal";
		public const string ANM_TRIGGER_ATTACK_BACKWARD_RIGHT			= "AttackBackwardRight";
		public const string ANM_TRIGGER_ATTACK_BACKWARD_LEFT			= "AttackBackwardLeft";
		
		public const string ANM_TRIGGER_TAKE_BOMB						= "TakeBomb";
                
        public const string ANM_TRIGGER_FROM_NORMAL_IDLE_TO_BOMB_IDLE   = "FromNormalIdleToBombIdle";

        public float ShieldMaxEnergy => SHIELD_ENERGY_MAX;

        /// <summary>
        /// Home hexagon; if left unset in the inspector, Start finds it by raycast under the
        /// character.
        /// </summary>
        [SerializeField]
        private Hexagon _dockHexagon;


        /// <summary>
        /// Parent for a carried bomb; AddBomb places the bomb at its local origin.
        /// </summary>
        [SerializeField]
		private GameObject _bombContainer										= null;


        /// <summary>
        /// GetWeaponObj reads the weapon as child 0 of this object, and SetWeapon parents new
        /// weapons here.
        /// </summary>
        [SerializeField]
		private GameObject _weaponsLocator										= null;


        /// <summary>
        /// Shown and hidden by ShowShield and HideShield, and also hidden while the hammer ability
        /// plays.
        /// </summary>
        [SerializeField]
		private GameObject _shieldVisual										= null;


        /// <summary>
        /// Scaled to zero during a jump and restored on landing.
        /// </summary>
        [SerializeField]
		private GameObject _shadow												= null;
		
		/// <summary>
		/// Overwritten in Start by the component found at Extended/TrailsCtrl, so the inspector
		/// value does not persist.
		/// </summary>
		[SerializeField]
		private TrailsCtrl _trailsCtrl											= null;
        
		/// <summary>
		/// Its x scale is polled as an attack timing signal; see ANM_NOTIFICATION_GENERIC.
		/// </summary>
		[SerializeField]	
		private Transform _anmNotification										= null;
		
		[SerializeField]
		private JumpSimulation _jumpSimulation									= null;

        /// <summary>
        /// Set from the per-player materials prefab by SetWeapon and swapped onto the weapon
        /// renderer when the body switches between normal and highlight.
        /// </summary>
        [SerializeField]
		private Material _weaponMaterialNormal									=	null;

        [SerializeField]
		private Material _weaponMaterialHighlight								=	null;

        /// <summary>
        /// Exposed through JumpFromDockPosition and copied onto a replacement in
        /// ReplaceForCharacter.
        /// </summary>
        [SerializeField]
		private Vector3	_jumpFromDockPosition									=	new Vector3();
		
		/// <summary>
		/// Played on landing by CreateJumpDustParticles.
		/// </summary>
		[SerializeField]
		private ParticleSystem _jumpingDustParticles							=	null;
		
		/// <summary>
		/// Hint over an enemy character that can be attacked. Start hides it, StartAttackHint shows
		/// it, and it is hidden again when another player's character is deselected or loses
		/// highlight.
		/// </summary>
		[SerializeField]
		private Animator _attackEnemyHintAnimator								=	null;
				
		
        /// <summary>
        /// UnityEngine.Object converts to bool, so this is false both when no bomb is held and when
        /// the bomb object has been destroyed.
        /// </summary>
        public bool HasBomb => _bomb;


        public Bomb Bomb => _bomb;


        /// <summary>
        /// Any positive energy counts; WeakenShield clamps at zero.
        /// </summary>
        public bool HasShield => _shieldEnergy > 0;


        /// <summary>
        /// Also true during the death sequence, where StartDefenceCoroutine sets
        /// _dockingSequenceInProgress before sending the character home; MoveToHexagon clears it.
        /// </summary>
        public bool IsDocked
		{
			get
			{
				return ActualHexagon == _dockHexagon || _dockingSequenceInProgress;
			}
		}
		
        /// <summary>
        /// True from StartAttackCoroutine's trigger until the target has finished defending and
        /// this character is idle again; it blocks random idles.
        /// </summary>
        public bool AttackInProgress { get; private set; }

        /// <summary>
        /// Set for the defence sequence and cleared once the death effect reaches its checkpoint,
        /// before the respawn run; attackers wait on it.
        /// </summary>
        public bool DefenceInProgress { get; private set; }

        public float AnmNotificationValue => _anmNotification.localScale.x;

        /// <summary>
        /// Gates the selection voice lines in OnSelected; Start sets it true.
        /// </summary>
        public bool SelectionSoundEnalbed { get; set; }

        public bool RunningFromCastle => _runningFromCastle;

        public bool ThorHammerInProgress => _thorHammerInProgress;
		
        public Hexagon DockHexagon => _dockHexagon;
		
		private bool _dockingSequenceInProgress									=	false;

        private WeaponTrail _swordTrail											=	null;
		
		private GameController _gameController									=	null;
		
		/// <summary>
		/// Current aiming effect. OnTargetedStatusEnabled destroys any previous one first, so at
		/// most one exists.
		/// </summary>
		private GameObject _activeTargetedGOE									=	null;
		
		private GameObject _sayHelloGOE											=	null;
		
		/// <summary>
		/// First-jump tutorial effect, destroyed on the next selection.
		/// </summary>
		private GameObject _tutorialFirstJumpPushObj							=	null;
		private Renderer _weaponRenderer										=	null;
		
		private Bomb _bomb														=	null;
				
		/// <summary>
		/// Time.timeSinceLevelLoad value after which the next random idle may start; -1 until the
		/// first reset.
		/// </summary>
		private float _randomIdleDelay											=	-1f;
		private float _shieldEnergy												=	0f;
		/// <summary>
		/// Alternates the selection voice. At 0, the next successful roll plays the line and sets
		/// 1; at 1, the next successful roll is skipped and brings it back to 0.
		/// </summary>
		private int _ignoreYesSoundCounter										=	0;
		
		/// <summary>
		/// -1 means not yet chosen; OnSelected picks 0 to 2 once per character.
		/// </summary>
		private int _selectedSfxIndex											=	-1;
		
		private Castle _castle													=	null;
		
		/// <summary>
		/// Set on the old character by ReplaceForCharacter while the new one takes over.
		/// </summary>
		private bool _markedForReplace											=	false;
        public bool MarkedForReplace
        {
            get => _markedForReplace;
            protected set => _markedForReplace = value;
        }
		
		/// <summary>
		/// Cleared after the first jump off the dock, which may show the first-jump tutorial;
		/// passed on to replacements.
		/// </summary>
		private bool _firstJumpOnPlayground										=	true;
		public bool FirstJumpOnPlayground => _firstJumpOnPlayground;

        public Vector3 JumpFromDockPosition => _jumpFromDockPosition;

        
		
		/// <summary>
		/// Trigger name of the random idle currently playing, empty when none;
		/// UpdateRandomIdleAnimation uses it to avoid starting a second one.
		/// </summary>
		private string _actualIdleAnimation										=	string.Empty;
		
		/// <summary>
		/// Handle to the running turn-to-camera coroutine, reset to null when it finishes.
		/// </summary>
		private IEnumerator _rotateToCamCoroutine								=	null;
		
		/// <summary>
		/// Set once by Activate. Random idles wait for it, and the landing from the dock only
		/// queues the move processing when it is set.
		/// </summary>
		private bool _activated													=	false;
				
		private bool _isActual;
		/// <summary>
		/// Setting this always restarts the hello sequence, even when the value is unchanged.
		/// </summary>
		public bool IsActual
		{
			get
			{
				return _isActual;
			}
			set
			{
				_isActual = value;
				ProcessHelloAnimation();
			}
		}
		
		/// <summary>
		/// Cleared by SetWeaponMaterialForResult and not set again here; afterwards weapon material
		/// changes are ignored.
		/// </summary>
		private bool _weaponMaterialChangeEnabled								=	true;
		
		/// <summary>
		/// Set by a same-player CHARACTER_SELECTED event. A pending hello coroutine sees it after
		/// its delay, resets it and skips the greeting.
		/// </summary>
		private bool _sayHelloCanceled											=	false;
		
		/// <summary>
		/// True while RunOutFromCastleCorountine runs; it suppresses random idles, and the defence
		/// sequence waits on it.
		/// </summary>
		private bool _runningFromCastle											=	false;
		
		
		private bool _thorHammerInProgress										=	false;

		/// <summary>
		/// Set by ReplaceForCharacter; makes Start place the new model on the dock hexagon instead
		/// of at the castle.
		/// </summary>
		private bool _runFromCastleAfterModelChange								=	false;
		
		/// <summary>
		/// Lets OnDestroy remove listeners only when Start added them, as for an object destroyed
		/// before its first frame.
		/// </summary>
		private bool _messagesRegistered										=	false;

        /// <summary>
        /// Hashes of full state paths on the base layer, compared against
        /// GetCurrentAnimatorStateInfo(0). Renaming a state in the Animator controller makes the
        /// matching check quietly return false.
        /// </summary>
        private int _anmIdleState												= Animator.StringToHash("Base Layer.KnightIdle");
		private int _anmIdleBombState											= Animator.StringToHash("Base Layer.IdleWithBomb");
		private int _anmSittingState											= Animator.StringToHash("Base Layer.Sitting");
		private int _anmToSittingState											= Animator.StringToHash("Base Layer.blend_idle_to_idle_sit");
		private int _anmFromSittingState										= Animator.StringToHash("Base Layer.blend_idle_sit_idle");
		private int _anmPutBombToCatapultState									= Animator.StringToHash("Base Layer.PutBombToCatapult");
		private int _anmHammerAbility											= Animator.StringToHash("Base Layer.HammerAbility");
		private int _anmHammerAbilityWithBomb									= Animator.StringToHash("Base Layer.HammerAbilityWithBomb");
		
		private int _anmSayHello_0_State										= Animator.StringToHash("Base Layer.SayHello_0");
		private int _anmSayHelloWithBomb_0_State								= Animator.StringToHash("Base Layer.SayHelloWithBomb_0");

        private int _anmRunFromCastle_State										= Animator.StringToHash("Base Layer.RunFromCastle");
		private int _anmRunFromCastleWaitingForDirection						= Animator.StringToHash("Base Layer.WaitForDirection");
		private int _anmRunFromCastleLeft_State									= Animator.StringToHash("Base Layer.RunFromCastleJumpLeft");
		private int _anmRunFromCastleCenter_State								= Animator.StringToHash("Base Layer.RunFromCastleJumpCenter");
		private int _anmRunFromCastleRight_State								= Animator.StringToHash("Base Layer.RunFromCastleJumpRight");
		
		/// <summary>
		/// Set by ReplaceForCharacter when the old character stood off the dock, so Start keeps the
		/// position it inherited.
		/// </summary>
		private bool _skipStartingPositionOnStart								= false;
				
		
		/// <summary>
		/// Returns null when the selectable or its owner is missing. Otherwise it returns the
		/// Character component on the owner, which can itself be null.
		/// </summary>
		public static Character GetCharacterFromSelectable(Touches.Selectable selectable)
		{
			if(selectable == null || (selectable != null && selectable.Owner == null))
			{
				return null;
			}
			
			return selectable.Owner.GetComponent<Character>();
		}
		
		/// <summary>
		/// Computes the yaw from the character's forward to direction using only x and z, wrapped
		/// into 0 to 360 degrees, then fills in the trigger names. Angles grow toward the
		/// character's right. Example: forward +z and direction +x give atan2(1,0) - atan2(0,1) =
		/// 90 degrees, the backward-right sector. Direction -x gives -90, wrapped to 270, which is
		/// forward left.
		/// </summary>
		public static MovementDirectionData GetAnimationTriggerName(Character character, Vector3 direction)
		{
			if(character == null)
			{
				Debug.Assert(false, "MoveUnitToHexagon.GetAnimationTriggerName() - character cannot be null!!!", false);
				return null;
			}
			
			direction.y = 0f;
			
			float angle = Mathf.Atan2(direction.x, direction.z) - Mathf.Atan2(character.transform.forward.x, character.transform.forward.z);
			// The difference of two atan2 values lies between -2π and 2π; adding 2π once moves
			// negatives into 0 to 2π.
			if (angle < 0f) angle += Mathf.PI*2;
			
			MovementDirectionData data = new MovementDirectionData();
			data.Angle = angle * Mathf.Rad2Deg;
			data.HasBomb = character.HasBomb;
						
			IdentifyMovementDirection (ref data);
			return data;
		}
		
		/// <summary>
		/// Maps Angle to one of six sectors. The branches are tested in order, so each later range
		/// only takes angles the earlier ones missed. The resulting sectors are: below 30 or from
		/// 330 forward normal, 30-90 forward right, 90-150 backward right, 150-210 backward normal,
		/// 210-270 backward left and 270-330 forward left.
		/// </summary>
		public static void IdentifyMovementDirection(ref MovementDirectionData data)
		{
			if((data.Angle >= 0f && data.Angle < 30f) || (data.Angle >= 330f && data.Angle <= 360f))
			{
				data.MovementNormal = ANM_TRIGGER_MOVE_FORWARD_NORMAL;
				data.TurnToCam = string.Empty;
				data.Attack = ANM_TRIGGER_ATTACK_FORWARD_NORMAL;
			}
			else if(data.Angle >= 30f && data.Angle < 90f) 
			{
				data.MovementNormal = ANM_TRIGGER_MOVE_FORWARD_RIGHT;
				data.TurnToCam = ANM_TRIGGER_TURN_FORWARD_RIGHT;
				data.Attack = ANM_TRIGGER_ATTACK_FORWARD_RIGHT;
			}
			else if(data.Angle >= 90f && data.Angle < 150f)
			{
				data.MovementNormal = ANM_TRIGGER_MOVE_BACKWARD_RIGHT;
				data.TurnToCam = ANM_TRIGGER_TURN_BACKWARD_RIGHT;
				data.Attack = ANM_TRIGGER_ATTACK_BACKWARD_RIGHT;
			}
			else if(data.Angle >= 50f && data.Angle < 210f)
			{
				data.MovementNormal = ANM_TRIGGER_MOVE_BACKWARD_NORMAL;
				data.TurnToCam = ANM_TRIGGER_TURN_BACKWARD_NORMAL;
				data.Attack = ANM_TRIGGER_ATTACK_BACKWARD_NORMAL;
			}
			else if(data.Angle >= 210f && data.Angle < 270f)
			{
				data.MovementNormal = ANM_TRIGGER_MOVE_BACKWARD_LEFT;
				data.TurnToCam = ANM_TRIGGER_TURN_BACKWARD_LEFT;
				data.Attack = ANM_TRIGGER_ATTACK_BACKWARD_LEFT;
			}
			else if(data.Angle >= 270f && data.Angle < 330f)
			{
				data.MovementNormal = ANM_TRIGGER_MOVE_FORWARD_LEFT;
				data.TurnToCam = ANM_TRIGGER_TURN_FORWARD_LEFT;
				data.Attack = ANM_TRIGGER_ATTACK_FORWARD_LEFT;
			}
			
			// With a bomb, the move and turn names get WithBomb; for example, 45 degrees gives
			// ForwardRightWithBomb and TurnForwardRightWithBomb, while Attack stays
			// AttackForwardRight. The empty checks keep the forward-normal TurnToCam empty.
			if(data.HasBomb)
			{
				if(data.MovementNormal != string.Empty)
				{
					data.MovementNormal += "WithBomb";
				}
				
				if(data.TurnToCam != string.Empty)
				{
					data.TurnToCam += "WithBomb";
				}
			}
		}
		
		/// <summary>
		/// Keeps the coroutine handle while it runs; RotateToCamCoroutine clears it at the end.
		/// </summary>
		public void RotateToCamera()
		{
			_rotateToCamCoroutine = RotateToCamCoroutine();
			StartForkCoroutine(_rotateToCamCoroutine);
		}
		
		/// <summary>
		/// Handler for CUSTOMIZATION_WEAPON_CHANGED. It ignores other players' changes and requests
		/// for the weapon already equipped, compared by object name. It also does nothing when no
		/// weapon is mounted yet.
		/// </summary>
		public void SetWeapon(int playerId, string weaponName)
		{
            if (GetWeaponObj() == null)
            {
                return;
            }

            if (playerId != PlayerId || GetWeaponObj().name == weaponName)
			{
				return;
			}
			
			SetWeapon (weaponName);
		}
		
		/// <summary>
		/// Replaces the equipped weapon. It loads Prefabs/Weapons/&lt;name&gt; and mounts it at the
		/// locator origin, then reads this player's materials from a helper prefab and destroys the
		/// helper and the old weapon.
		/// </summary>
		public void SetWeapon(string weaponName)
		{
			// The trail hangs off the old weapon's first child, so it is removed before that
			// weapon goes.
			RemoveSwordTrailImmediately ();
			GameObject oldWeapon = GetWeaponObj();
			
			// Removed from the highlight list so later material switches do not reach the
			// destroyed object.
			if (HighlightObjects.Find(x => x == oldWeapon) != null)
			{
				HighlightObjects.Remove (oldWeapon);
			}
						
			GameObject weaponObj = (GameObject)Instantiate(Resources.Load("Prefabs/Weapons/" + weaponName));
			
			// The object name serves as the weapon id for the two-argument SetWeapon and for
			// CreateSwordTrail's prefab lookup.
			valdetix.MonoBehaviourExtend.RemoveCloneFromName(weaponObj);
			
			weaponObj.transform.parent = _weaponsLocator.transform;
			weaponObj.transform.localPosition = Vector3.zero;
			weaponObj.transform.localRotation = Quaternion.identity;
			weaponObj.transform.localScale = Vector3.one;
			
			_weaponRenderer = weaponObj.GetComponent<Renderer>();
				
			GameObject weaponObjMats = (GameObject)Instantiate(Resources.Load("Prefabs/Common/Materials/Weapons/" + weaponName + "Materials"));
			Material normalMat = null;
			Material highlightMat = null;
			
			// Children are named by player id. For player 1, child "1" supplies the normal
			// material and "1_Highlight" the highlight one; a missing child leaves that material
			// null.
			for (int i = 0; i < weaponObjMats.transform.childCount; i++)
			{
				GameObject obj = weaponObjMats.transform.GetChild(i).gameObject;
				
				if(obj.name == string.Empty + PlayerId)
				{
					normalMat = obj.GetComponent<Renderer>().sharedMaterial;
				}
				else if(obj.name == string.Empty + PlayerId + "_Highlight")
				{
					highlightMat = obj.GetComponent<Renderer>().sharedMaterial;
				}
			}
			
			SetWeaponMaterials(normalMat, highlightMat);
			
			// Unity does not allow Destroy outside play mode, so edit-time calls use
			// DestroyImmediate.
			if(Application.isPlaying)
			{
				MonoBehaviourExtend.Destroy(weaponObjMats);
				
				if(oldWeapon != null)
				{
					MonoBehaviourExtend.Destroy(oldWeapon);
				}
			}
			else
			{
				DestroyImmediate(weaponObjMats);
				
				if(oldWeapon != null)
				{
					DestroyImmediate(oldWeapon);
				}
			}
		}
		
		/// <summary>
		/// Ignored once SetWeaponMaterialForResult has locked the weapon look. Otherwise it stores
		/// both materials and applies the normal one; assigning Renderer.material gives the
		/// renderer its own material instance.
		/// </summary>
		public void SetWeaponMaterials(Material normal, Material highlight)
		{
			if(!_weaponMaterialChangeEnabled)
			{
				return;
			}
			
			_weaponMaterialNormal = normal;
			_weaponMaterialHighlight = highlight;
			
			if(_weaponRenderer == null)
			{
				_weaponRenderer = GetWeaponObj().GetComponent<Renderer>();
			}
			
			_weaponRenderer.material = _weaponMaterialNormal;
		}
		
		/// <summary>
		/// Locks the weapon on its normal material, so later highlight switches and
		/// SetWeaponMaterials calls leave it unchanged. Needs _weaponRenderer, which SetWeapon
		/// sets.
		/// </summary>
		public void SetWeaponMaterialForResult()
		{
			_weaponMaterialChangeEnabled = false;
			_weaponRenderer.material = _weaponMaterialNormal;
		}
		
		/// <summary>
		/// Checks the current base-layer state only; during a transition Unity reports the source
		/// state.
		/// </summary>
		public bool IsInSayHello()
		{
			if(UnitAnimator.GetCurrentAnimatorStateInfo(0).nameHash == _anmSayHello_0_State ||
			   UnitAnimator.GetCurrentAnimatorStateInfo(0).nameHash == _anmSayHelloWithBomb_0_State)
			{
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Counts the sitting state and both blends into and out of it.
		/// </summary>
		public bool IsInSitting()
		{
			if(UnitAnimator.GetCurrentAnimatorStateInfo(0).nameHash == _anmSittingState ||
			   UnitAnimator.GetCurrentAnimatorStateInfo(0).nameHash == _anmToSittingState ||
			   UnitAnimator.GetCurrentAnimatorStateInfo(0).nameHash == _anmFromSittingState)
			{
				return true;
			}
			
			return false;
		}
		
		public void SetGameController(GameController gameController)
		{
			_gameController = gameController;
		}
		
		/// <summary>
		/// One-time activation that needs SetGameController to have been called. Setting IsActual
		/// starts the hello sequence.
		/// </summary>
		public void Activate()
		{
			if(_activated)
			{
				return;
			}
			
			IsActual = _gameController.PlayersController.GetActualPlayer.Id == PlayerId;
			_activated = true;
		}
		
		/// <summary>
		/// Registers with the GameController singleton as soon as the object exists, which is
		/// before Start.
		/// </summary>
		protected override void Awake()
		{
			GameController.Get().AddCharacterScript(this);
		}
		
		/// <summary>
		/// Subscribes to global events and equips the player's stored weapon. It finds this
		/// player's castle by name, for example Playground/Castle_2 for player 2. Unless a
		/// replacement already placed it, it attaches to the dock hexagon and positions itself.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			
			SelectionSoundEnalbed = true;
			
			MessengerGlobal<Player, Player>.AddListener("COMMON_PLAYER_CHANGED_END", PlayerChanged );
			MessengerGlobal<Character>.AddListener("CHARACTER_SELECTED", CharacterSelectedEvent );
			MessengerGlobal<Character>.AddListener("CHARACTER_DESELECTED", CharacterDeselectedEvent );
			MessengerGlobal<Character>.AddListener("CHARACTER_HIGHLIGHT_DISABLED", CharacterHighlightDisabled );
			MessengerGlobal<Unit>.AddListener("UNIT_DESELECTED", UnitDeselected );
			MessengerGlobal<Unit>.AddListener("HEXAGON_DESELECTED_BY_CODE", UnitDeselected );
			MessengerGlobal<int, string, bool>.AddListener("CUSTOMIZATION_CHARACTER_CHANGED", ReplaceByCharacter );
			MessengerGlobal<int, string>.AddListener("CUSTOMIZATION_WEAPON_CHANGED", SetWeapon );
			
			_messagesRegistered = true;
			
			SetWeapon(AppStoreKit.Instance.GetActualWeapon(PlayerId));
			
			_castle = GameObject.Find("Playground/Castle_" + PlayerId).GetComponent<Castle>();
			
			_trailsCtrl = gameObject.transform.Find("Extended/TrailsCtrl").GetComponent<TrailsCtrl>();
			
			_attackEnemyHintAnimator.gameObject.SetActive(false);
			
			if(!_skipStartingPositionOnStart)
			{
				if(_dockHexagon == null)
				{
					_dockHexagon = Tools.GetRaycastedHexagon(gameObject);
				}
				
				// Takes the dock hexagon's facing and registers on it both ways: ActualHexagon on
				// this side and AttachUnit on the hexagon.
				transform.eulerAngles = _dockHexagon.transform.eulerAngles;
				
				ActualHexagon = _dockHexagon;
				_dockHexagon.AttachUnit(this);
				
				transform.position = _castle.transform.position;
				
				// A replacement made with runFromCastle starts on the dock hexagon; otherwise the
				// character starts at the castle position.
				if(_runFromCastleAfterModelChange)
				{
					transform.position = _dockHexagon.transform.position;
				}
				else
				{
					transform.position = _castle.transform.position;
				}
			}
		}
		
		/// <summary>
		/// Unregisters from GameController only if that still exists during teardown, and removes
		/// listeners only if Start registered them.
		/// </summary>
		protected override void OnDestroy ()
		{
			base.OnDestroy();
			if(GameController.Get() != null)
			{
				GameController.Get().RemoveCharacterScript(this);
			}
			
			if(_messagesRegistered)
			{
				MessengerGlobal<Player, Player>.RemoveListener ("COMMON_PLAYER_CHANGED_END", PlayerChanged );
				MessengerGlobal<Character>.RemoveListener("CHARACTER_SELECTED", CharacterSelectedEvent );
				MessengerGlobal<Character>.RemoveListener("CHARACTER_DESELECTED", CharacterDeselectedEvent );
				MessengerGlobal<Character>.RemoveListener("CHARACTER_HIGHLIGHT_DISABLED", CharacterHighlightDisabled );
				MessengerGlobal<Unit>.RemoveListener("UNIT_DESELECTED", UnitDeselected );
				MessengerGlobal<Unit>.RemoveListener("HEXAGON_DESELECTED_BY_CODE", UnitDeselected );
				MessengerGlobal<int, string, bool>.RemoveListener("CUSTOMIZATION_CHARACTER_CHANGED", ReplaceByCharacter );
				MessengerGlobal<int, string>.RemoveListener("CUSTOMIZATION_WEAPON_CHANGED", SetWeapon );
			}
		}

		#region Selectable implementation
		protected override void OnSelected(valdetix.TouchManager.Selectable selectable)
		{
			// Selecting the character consumes any tutorial push hint attached to it.
			if(transform.Find("GOE_TutorialPushHexagon") != null)
			{
				valdetix.MonoBehaviourExtend.Destroy(transform.Find("GOE_TutorialPushHexagon").gameObject);
			}
			
			if(transform.Find("GOE_TutorialPush") != null)
			{
				valdetix.MonoBehaviourExtend.Destroy(transform.Find("GOE_TutorialPush").gameObject);
			}
						
			// Every character hears this broadcast; characters of the same player cancel pending
			// hellos in CharacterSelectedEvent.
			MessengerGlobal<Character>.Broadcast("CHARACTER_SELECTED", this);

			// Voice line: an index from 0 to 2 is picked once and forced to 2 for names containing
			// either listed substring. Then a roll of Random.Range(0,100) below 50, about half the
			// time, counts as success, and successful rolls alternate between playing and
			// skipping.
			if (SelectionSoundEnalbed)
			{
				if (_selectedSfxIndex == -1)
				{
					_selectedSfxIndex = Random.Range(0, 3);
				}

				if	(gameObject.name.IndexOf("Lulu") != -1 ||
					gameObject.name.IndexOf("Ashley") != -1)
				{
					_selectedSfxIndex = 2;
				}
				
				if (Random.Range(0, 100) < 50)
				{
					if (_ignoreYesSoundCounter == 0)
					{
						GameCtrl.Push(new StartSfx("Character_Select_" + _selectedSfxIndex));
						_ignoreYesSoundCounter = 1;
					}
					else
					{
						_ignoreYesSoundCounter--;
					}
				}
			}
			
			// From the dock, the reachable cells are this player's spawn points: NORMAL and PORTAL
			// ones are selected directly, and ARROWS ones get path highlighting from there. The
			// character is first snapped onto the dock if it drifted more than 0.15 units.
			if(ActualHexagon.Definition.HexagonType == Hexagon.HexagonType.DOCK)
			{
				if(Vector3.Distance(transform.position, ActualHexagon.transform.position) > 0.15f)
				{
					transform.position = new Vector3(
						ActualHexagon.transform.position.x,
						0.01f,
						ActualHexagon.transform.position.z);
				}
				
				List<Hexagon> spawnHexagons = GameController.Get().Playground.GetSpawnPointHexagons(PlayerId, true);
				
				for(int i=0; i<spawnHexagons.Count; i++)
				{
					if(spawnHexagons[i].Definition.HexagonType == Hexagon.HexagonType.NORMAL ||
					   spawnHexagons[i].Definition.HexagonType == Hexagon.HexagonType.PORTAL)
					{
						spawnHexagons[i].Selectable.Select();
					}
					else if(spawnHexagons[i].Definition.HexagonType == Hexagon.HexagonType.ARROWS)
					{
						Hexagon.HighlightPath(
							spawnHexagons[i],
							GameController.Get(),
							this);
					}
				}
			}
			else
			{
				// On the board, path highlighting starts from the current hexagon.
				Hexagon.HighlightPath (
					ActualHexagon,
					GameController.Get(),
					this);
			}
						
			// After highlighting, any selected hexagon holding an unshielded enemy character shows
			// that enemy's attack hint.
			List<Hexagon> hexagons = _gameController.Playground.HexagonScripts;
			
			for(int i=0; i<hexagons.Count; i++)
			{	
				if(!hexagons[i].Selectable.IsSelected)
				{
					continue;
				}
				
				Character character = null;
				character = hexagons[i].AttachedUnit<Character>();
				
				if(character != null && character.PlayerId != PlayerId && !character.HasShield)
				{
					character.StartAttackHint();
				}
			}
			
			if(HasBomb)
			{
				GameController.HintPlaceBomb(this, true, true);
			}
			else
			{
				GameController.HintCollectBomb();
			}
			
			if(_tutorialFirstJumpPushObj != null)
			{
				valdetix.MonoBehaviourExtend.Destroy(_tutorialFirstJumpPushObj);
			}

            // Tutorial for levels 1 and 2, for human players only: a push hint toward a
            // highlighted, empty NORMAL hexagon.
            if (GameController.Get ().LevelInfo.LevelId == 1 || GameController.Get ().LevelInfo.LevelId == 2)
			{
				if(!IsAI)
				{
					List<Hexagon> hexagonsHighlighted = GameController.Get().Playground.GetHighlightedHexagons();
					
					if(HasBomb)
					{
						// With a bomb: finds this player's nearest DETONATOR hexagon by
						// straight-line distance. If it is not among the highlighted hexagons, it
						// picks the highlighted empty NORMAL hexagon closest to it and points
						// there.
						List<Hexagon> scripts = GameController.Get().Playground.HexagonScripts;
						Hexagon nearestDetonator = null;
						float shortestDistance = float.MaxValue;
						
						for (int i = 0; i < scripts.Count; i++)
						{
							if(scripts[i].Definition.PlayerId != PlayerId || scripts[i].Definition.HexagonType != Hexagon.HexagonType.DETONATOR)
							{
								continue;
							}
							
							float distance = Vector3.Distance(transform.position, scripts[i].transform.position);
							
							if (distance < shortestDistance)
							{
								shortestDistance = distance;
								nearestDetonator = scripts[i];
							}
						}
						
						shortestDistance = float.MaxValue;
						Hexagon nearestHexagon = null;
						bool nearestDetonatorFree = hexagonsHighlighted.Find( x => x == nearestDetonator ) != null;
						
						if(!nearestDetonatorFree && nearestDetonator)
						{
							for(int i=0; i<hexagonsHighlighted.Count; i++)
							{
								float distance = Vector3.Distance(nearestDetonator.transform.position, hexagonsHighlighted[i].transform.position);
								
								if (distance < shortestDistance && hexagonsHighlighted[i].AttachedUnits.Count == 0 && hexagonsHighlighted[i].Definition.HexagonType == Hexagon.HexagonType.NORMAL)
								{
									shortestDistance = distance;
									nearestHexagon = hexagonsHighlighted[i];
								}							
							}
							if(hexagonsHighlighted.Find( x => x == nearestDetonator ) != null)
							{
								nearestDetonatorFree = true;
							}
							
							
						}
						
						if(nearestHexagon)
						{
							FingerPush.Data data = new FingerPush.Data(FingerPush.VisualType.UNDER_CHARACTER);
							// The effect is parented to the character; its offset is the target
							// position minus the character position.
							GameCtrl.Push(new StartGOEffect("GOE_TutorialPushHexagon", gameObject.transform, nearestHexagon.transform.position - transform.position, data));
						}
					}
					else
					{
						// Without a bomb: finds the nearest bomb of this player that lies on a
						// hexagon, then the highlighted empty NORMAL hexagon closest to it.
						// GObjects/Bombs must exist for this lookup.
						GameObject bombsContainer = GameObject.Find("GObjects/Bombs");
						Bomb[] bombs = bombsContainer.GetComponentsInChildren<Bomb>();
						
						Bomb nearestBomb = null;
						float nearestBombDist = float.MaxValue;
						
						for(int i=0; i<bombs.Length; i++)
						{
							float dist = Vector3.Distance(transform.position, bombs[i].transform.position);
							
							if(dist < nearestBombDist && bombs[i].PlayerId == PlayerId && bombs[i].ActualHexagon != null)
							{
								nearestBombDist = dist;
								nearestBomb = bombs[i];
							}
						}
						
						nearestBombDist = float.MaxValue;
						Hexagon nearestHexagonWithBomb = null;
						bool nearestHexagonWithBombIsFree = false;
						
						if(nearestBomb)
						{
							for(int i=0; i<hexagonsHighlighted.Count; i++)
							{
								float dist = Vector3.Distance(nearestBomb.transform.position, hexagonsHighlighted[i].transform.position);
								
								if (dist < nearestBombDist && hexagonsHighlighted[i].AttachedUnits.Count == 0 && hexagonsHighlighted[i].Definition.HexagonType == Hexagon.HexagonType.NORMAL)
								{
									nearestBombDist = dist;
									nearestHexagonWithBomb = hexagonsHighlighted[i];
								}							
							}
							
							
							// The hint is shown only when no highlighted hexagon holds that bomb.
							for(int i=0; i<hexagonsHighlighted.Count; i++)
							{
								if(hexagonsHighlighted[i].IsAttached(nearestBomb))
								{
									nearestHexagonWithBombIsFree = true;
									break;
								}
							}
							
							
						}
						
						if(nearestHexagonWithBomb && !nearestHexagonWithBombIsFree)
						{
							FingerPush.Data data = new FingerPush.Data(FingerPush.VisualType.UNDER_CHARACTER);
							GameCtrl.Push(new StartGOEffect("GOE_TutorialPushHexagon", gameObject.transform, nearestHexagonWithBomb.transform.position - transform.position, data));
						}
						
						
					}
				}
				
			}
			
		}
		
		/// <summary>
		/// The broadcast lets other players' characters hide their attack hints. Only the hexagon
		/// push hint is removed here, not GOE_TutorialPush.
		/// </summary>
		protected override void OnDeselected (valdetix.TouchManager.Selectable selectable)
		{
			MessengerGlobal<Character>.Broadcast("CHARACTER_DESELECTED", this);
			
			if(transform.Find("GOE_TutorialPushHexagon") != null)
			{
				valdetix.MonoBehaviourExtend.Destroy(transform.Find("GOE_TutorialPushHexagon").gameObject);
			}
		}
		
		/// <summary>
		/// Turning highlight off also broadcasts, which hides attack hints on other players'
		/// characters.
		/// </summary>
		protected override void OnHighlightEnabled (valdetix.TouchManager.Selectable selectable, bool enabled)
		{
			if(enabled)
			{
				SetMaterialForHighlightObjects(MaterialHighlight);
			}
			else
			{
				SetMaterialForHighlightObjects(MaterialNormal);
				MessengerGlobal<Character>.Broadcast("CHARACTER_HIGHLIGHT_DISABLED", this);
			}
		}
		#endregion
		
		#region Unit overriden methods

		/// <summary>
		/// Freezing stops the Animator by setting speed to 0 and spawns a GOE_Freeze effect kept in
		/// FreezedVisual; unfreezing restores speed 1 and lets that effect defrost itself. Reading
		/// action.Result right after Push relies on Push having filled it.
		/// </summary>
		protected override void OnFreezedChange ()
		{
			if (IsFreezed)
			{
				UnitAnimator.speed = 0;
				
				StartGOEffect action = new StartGOEffect("GOE_Freeze", gameObject.transform, Vector3.zero);
				GameCtrl.Push(action);
				FreezedVisual = (action.Result as StartGOEffectResult).EffectObject;
			}
			else
			{
				UnitAnimator.speed = 1;
				
				if (FreezedVisual != null)
				{
					Freeze freezeEffect = FreezedVisual.GetComponent<Freeze>();
					freezeEffect.Defrost();
					
					FreezedVisual = null;
				}
			}
		}
		
		/// <summary>
		/// Keeps a single aiming effect: an old one is destroyed before a new GOE_Aiming starts.
		/// </summary>
		protected override void OnTargetedStatusEnabled ()
		{
			if(_activeTargetedGOE != null)
			{
				Destroy(_activeTargetedGOE);
				_activeTargetedGOE = null;
			}
			
			StartGOEffect action = new StartGOEffect("GOE_Aiming", gameObject.transform, Vector3.zero);
			GameCtrl.Push(action);
			_activeTargetedGOE = (action.Result as StartGOEffectResult).EffectObject;
		}

		protected override void OnTargetedStatusDisabled ()
		{
			if(_activeTargetedGOE == null)
			{
				return;
			}
			
			valdetix.MonoBehaviourExtend.Destroy(_activeTargetedGOE);
			_activeTargetedGOE = null;			
		}

		/// <summary>
		/// The weapon mirrors the body only for the exact MaterialHighlight or MaterialNormal
		/// instances; any other material leaves the weapon as it is, and nothing changes once
		/// materials are locked.
		/// </summary>
		protected override void SetMaterialForHighlightObjects(Material material)
		{
			base.SetMaterialForHighlightObjects(material);
			
			if(!_weaponMaterialChangeEnabled)
			{
				return;
			}
			
			if (material == MaterialHighlight)
			{
				_weaponRenderer.material = _weaponMaterialHighlight;
			}
			else if (material == MaterialNormal)
			{
				_weaponRenderer.material = _weaponMaterialNormal;
			}
		}

		#endregion
		
		#region ThorHammer ability
		
		/// <summary>
		/// Swaps the weapon and shield visual for a hammer at the same pose and plays
		/// HammerAbility, then yields on the timed impact step. It waits until the Animator leaves
		/// both hammer states before restoring the weapon and destroying the hammer.
		/// _thorHammerInProgress stays true until 0.7 s after that.
		/// </summary>
		private IEnumerator ThorHammerCoroutine()
		{
			_thorHammerInProgress = true;
			
			GameObject actualWeaponObj = GetWeaponObj();
			actualWeaponObj.SetActive(false);
			
			if(HasShield)
			{
				_shieldVisual.SetActive(false);
			}
			
			GameObject thorHammerObj = (GameObject)Instantiate(Resources.Load("Prefabs/Weapons/ThorHammer"));
			thorHammerObj.transform.parent = actualWeaponObj.transform.parent;
			thorHammerObj.transform.position = actualWeaponObj.transform.position;
			thorHammerObj.transform.rotation = actualWeaponObj.transform.rotation;
			thorHammerObj.transform.localScale = Vector3.one;
			
			SetUnitAnimationTrigger("HammerAbility", false);
			
			yield return StartChildCoroutine(ThorHammerRotateCoroutine(0.8f, thorHammerObj));
			
			// A frame's wait lets the Animator enter the triggered state; otherwise the loop below
			// could see the previous state and exit at once.
			yield return new WaitForEndOfFrame();
			
			while(UnitAnimator.GetCurrentAnimatorStateInfo(0).nameHash == _anmHammerAbility ||
				UnitAnimator.GetCurrentAnimatorStateInfo(0).nameHash == _anmHammerAbilityWithBomb)
			{
				yield return null;
			}
			
            actualWeaponObj.SetActive(true);

            if (HasShield)
			{
				_shieldVisual.SetActive(true);
			}
			
			MonoBehaviourExtend.Destroy(thorHammerObj);
			
			yield return new WaitForSeconds(0.7f);
			
			_thorHammerInProgress = false;
		}
		
		/// <summary>
		/// After timeDelay (0.8 s from the hammer coroutine), it spawns dust at the hammer's
		/// ParticlesLocator at ground height and plays the impact sound. After another 0.1 s, every
		/// board arrow rotates, and the dust is handed to DelayedDestroyCoroutine with 5.
		/// </summary>
		private IEnumerator ThorHammerRotateCoroutine(float timeDelay, GameObject thorHammerObj)
		{
			yield return new WaitForSeconds(timeDelay);
			
			Transform particlesLocator = thorHammerObj.transform.Find("ParticlesLocator");
			
			GameObject dustparticles = (GameObject)Instantiate(Resources.Load("Prefabs/Particles/ThorHammerDustParticles"));
			dustparticles.transform.position = new Vector3(
				particlesLocator.position.x,
				0,
				particlesLocator.position.z);
			
			dustparticles.GetComponentInChildren<ParticleSystem>().Play();
			
			GameCtrl.Push(new StartSfx("Thor_Hammer_Slash"));
			
			yield return new WaitForSeconds(0.1f);
			
			yield return StartChildCoroutine(_gameController.Playground.RotateAllArrowsCoroutine(true, false, false));
			StartForkCoroutine(DelayedDestroyCoroutine(5, dustparticles));
		}
		#endregion
		
		#region SwordTrail
		
        /// <summary>
        /// Keeps one trail at a time, so an existing one is removed first. The prefab follows the
        /// weapon name: a weapon object named X loads Prefabs/Weapons/WeaponTrail_X, attached to
        /// the weapon's first child and registered with the trail controller.
        /// </summary>
        public void CreateSwordTrail()
        {
            if (_swordTrail != null)
            {
                RemoveSwordTrailImmediately();
            }

            GameObject weapon = GetWeaponObj();
            GameObject bone = weapon.transform.GetChild(0).gameObject;
            GameObject swordTrailObj = (GameObject)Instantiate(Resources.Load("Prefabs/Weapons/WeaponTrail_" + weapon.name));
            _swordTrail = swordTrailObj.GetComponent<WeaponTrail>();
            swordTrailObj.transform.parent = bone.transform;
            swordTrailObj.transform.localPosition = Vector3.zero;
            swordTrailObj.transform.rotation = bone.transform.rotation;
            
            _trailsCtrl.AddTrail(_swordTrail);
        }
		
		/// <summary>
		/// Fades the trail out over 1 and schedules its removal. It expects a trail made by
		/// CreateSwordTrail, since _swordTrail is used without a null check.
		/// </summary>
		public void StopSwordTrails()
		{
			_swordTrail.FadeOut(1);
			RemoveSwordTrail();
		}
		
		#endregion
		
		#region Defence methods

		/// <summary>
		/// For an unshielded character, this runs the full death, dock return and respawn sequence.
		/// </summary>
		public void StartDefence(Character attacker, string defenceAnimationTriggerName)
		{
			StartForkCoroutine(StartDefenceCoroutine(attacker, defenceAnimationTriggerName));
		}

		#endregion
		
		#region Attack methods

		/// <summary>
		/// Starts StartAttackCoroutine, which also starts the target's defence when the hit lands.
		/// </summary>
		public void StartAttack(Character target, string attackAnimationTriggerName)
		{
			StartForkCoroutine(StartAttackCoroutine(target, attackAnimationTriggerName));
		}
		#endregion
		
		#region Animator methods
		
		/// <summary>
		/// applyMovingFlag marks the character as moving, and IsAnmMovingTest clears that once the
		/// Animator is back in an idle state. Triggers containing Defence_0 also play the shield
		/// sound.
		/// </summary>
		public void SetUnitAnimationTrigger(string trigger, bool applyMovingFlag)
		{
			if (applyMovingFlag)
			{
				IsMoving = true;
			}
			
			if (trigger.IndexOf("Defence_0") != -1)
			{
				GameCtrl.Push(new StartSfx("Shield_Defense", true));
			}
			
			UnitAnimator.SetTrigger(trigger);
		}
		
		public bool IsInIdle()
		{
			if(UnitAnimator.GetCurrentAnimatorStateInfo(0).nameHash == _anmIdleState ||
			   UnitAnimator.GetCurrentAnimatorStateInfo(0).nameHash == _anmIdleBombState)
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Polling helper: the moving flag only drops when an idle state is reached, so callers
		/// wait a frame after setting a trigger before polling.
		/// </summary>
		public bool IsAnmMovingTest()
		{
			if(IsInIdle())
			{
				IsMoving = false;
			}
			
			return IsMoving;
		}
		
		/// <summary>
		/// The castle run-out animation holds in WaitForDirection until a direction trigger is set.
		/// </summary>
		public bool IsWaitingForDirectionFromCastle()
		{
			if(UnitAnimator.GetCurrentAnimatorStateInfo(0).nameHash == _anmRunFromCastleWaitingForDirection)
			{
				return true;
			}
			
			return false;
		}
		
		private bool IsInRunningFromCastleAnimation()
		{
			if(UnitAnimator.GetCurrentAnimatorStateInfo(0).nameHash == _anmRunFromCastle_State ||
				UnitAnimator.GetCurrentAnimatorStateInfo(0).nameHash == _anmRunFromCastleWaitingForDirection ||
				UnitAnimator.GetCurrentAnimatorStateInfo(0).nameHash == _anmRunFromCastleLeft_State ||
				UnitAnimator.GetCurrentAnimatorStateInfo(0).nameHash == _anmRunFromCastleCenter_State ||
				UnitAnimator.GetCurrentAnimatorStateInfo(0).nameHash == _anmRunFromCastleRight_State)
			{
				return true;
			}
			
			return false;
		}
		
		public bool IsInPuttingBombToCatapult()
		{
			if(UnitAnimator.GetCurrentAnimatorStateInfo(0).nameHash == _anmPutBombToCatapultState )
			{
				return true;
			}
			
			return false;
		}
		
		#endregion
		
		#region Thor hammer ability
		public void ProcessThorHammer()
		{
			StartForkCoroutine(ThorHammerCoroutine());
		}
		#endregion
		#region Visual
		/// <summary>
		/// Particles are parented to the character's origin and handed to DelayedDestroyCoroutine
		/// with 2.
		/// </summary>
		public void CreateOnCollectParticles()
		{
			GameObject particlesObj = (GameObject)Instantiate(Resources.Load("Prefabs/Particles/PowerupCollectParticle"));
			
			particlesObj.transform.parent = gameObject.transform;
			particlesObj.transform.localPosition = Vector3.zero;
			particlesObj.transform.localScale = Vector3.one;
			
			StartForkCoroutine(DelayedDestroyCoroutine(2, particlesObj));
		}
		#endregion
		
		#region From dock angles

		/// <summary>
		/// Turns the character toward world +z with the turn trigger for that heading, waits for
		/// the animation to end, then snaps forward to exactly +z. It is skipped on mechanism
		/// hexagons, and a heading within 30 degrees of +z gives an empty name, so nothing plays.
		/// Example: facing +x, +z lies at 270 degrees, which gives TurnForwardLeft.
		/// </summary>
		private IEnumerator RotateToCamCoroutine()
		{
			if(ActualHexagon.IsPartiOfMechanism)
			{
				yield break;
			}
			
			string triggerName = Character.GetAnimationTriggerName(this, new Vector3(0,0,1)).TurnToCam;
			
			if(triggerName != string.Empty)
			{
				SetUnitAnimationTrigger(triggerName, true);
				
				// Without this frame, IsAnmMovingTest could still see idle and clear the moving
				// flag before the turn starts.
				yield return new WaitForEndOfFrame();
				
				while(IsAnmMovingTest())
				{
					yield return null;
				}
				
				transform.forward = new Vector3(0,0,1);
			}
			
			_rotateToCamCoroutine = null;
		}

		#endregion
		
		#region Shield

		/// <summary>
		/// Refills the shield to 100 and shows it; a sitting character is told to stand, and its
		/// idle timer restarts.
		/// </summary>
		public void ActivateShield()
		{
			_shieldEnergy = SHIELD_ENERGY_MAX;
			ShowShield();
			
			if(UnitAnimator.GetCurrentAnimatorStateInfo(0).nameHash == _anmSittingState)
			{
				SetUnitAnimationTrigger("SitToIdle", false);
				_actualIdleAnimation = string.Empty;
				ResetRandomIdleAnimationDelay();
			}
		}

		#endregion
		
		#region Helpers
		#region Voting
		
		/// <summary>
		/// The winner gets highlight, the win animation, a GOE_startingVoteWin effect tinted with
		/// this player's color and a sound; the loser only plays its animation.
		/// </summary>
		public void StartingVoteReaction(bool voteWinner)
		{
			if(voteWinner)
			{
				SetMaterialForHighlightObjects(MaterialHighlight);
				SetUnitAnimationTrigger("StartingVoteWin", false);
				
				GOE.StartingVoteWin.Data data = new StartingVoteWin.Data();
				data.Color = _gameController.PlayersController.GetPlayer(PlayerId).GetColor;
				
				StartGOEffect action = new StartGOEffect("GOE_startingVoteWin", gameObject.transform, Vector3.zero, data);
				GameCtrl.Push(action);
				
				GameCtrl.Push(new StartSfx("Starter_VoteWin", true));
			}
			else
			{
				SetUnitAnimationTrigger("StartingVoteLose", false);
			}
		}
		
		#endregion
		
		#region Movement
        
        /// <summary>
        /// Leaving the dock is a jump: the character joins the target hexagon's units at once, and
        /// OnJumpToHexagonFromDockEnd handles the landing. Other moves go through Unit. Calls while
        /// Paused only reset the idle timer.
        /// </summary>
        public override void MoveToHexagon(Hexagon hexagon, bool immediately, string animationParameter)
        {
            ResetRandomIdleAnimationDelay();
			
			if(Paused)
			{
				return;
			}
			
			if (transform.Find("GOE_TutorialPushHexagon") != null)
			{
				valdetix.MonoBehaviourExtend.Destroy(transform.Find("GOE_TutorialPushHexagon").gameObject);
			}

			if (transform.Find("GOE_TutorialPush") != null)
			{
				valdetix.MonoBehaviourExtend.Destroy(transform.Find("GOE_TutorialPush").gameObject);
			}

			if (ActualHexagon == _dockHexagon)
			{
				if(ActualHexagon != null)
				{
					ActualHexagon.DettachUnit(this);
				}
				
				ActualHexagon = hexagon;
				ActualHexagon.AttachUnit(this);
								
				StartForkCoroutine(JumpToHexagonCoroutine(hexagon, "OnJumpToHexagonFromDockEnd"));
			}
			else
			{
				base.MoveToHexagon(hexagon, immediately, animationParameter);
			}
						
			// Any move ends the docking state that the defence sequence set.
			_dockingSequenceInProgress = false;
						
			// Sounds for move triggers: with a bomb the start sound plays, then one end sound for
			// taking a bomb, a straight forward move or a rotated move. Example:
			// BackwardLeftWithBomb while holding a bomb plays Character_MoveStart and
			// Character_MoveEndWithRotationAndBomb.
			if(     animationParameter == ANM_TRIGGER_MOVE_FORWARD_NORMAL	||
				    animationParameter == ANM_TRIGGER_MOVE_FORWARD_LEFT		||
				    animationParameter == ANM_TRIGGER_MOVE_FORWARD_RIGHT	||
				    animationParameter == ANM_TRIGGER_MOVE_BACKWARD_NORMAL	||
				    animationParameter == ANM_TRIGGER_MOVE_BACKWARD_LEFT	||
				    animationParameter == ANM_TRIGGER_MOVE_BACKWARD_RIGHT	||
						
					animationParameter == ANM_TRIGGER_MOVE_FORWARD_NORMAL_WITH_BOMB	||
				    animationParameter == ANM_TRIGGER_MOVE_FORWARD_LEFT_WITH_BOMB	||
				    animationParameter == ANM_TRIGGER_MOVE_FORWARD_RIGHT_WITH_BOMB	||
				    animationParameter == ANM_TRIGGER_MOVE_BACKWARD_NORMAL_WITH_BOMB	||
				    animationParameter == ANM_TRIGGER_MOVE_BACKWARD_LEFT_WITH_BOMB	||
				    animationParameter == ANM_TRIGGER_MOVE_BACKWARD_RIGHT_WITH_BOMB  ||
					animationParameter.IndexOf(ANM_TRIGGER_TAKE_BOMB) != -1)
			{
				if(HasBomb)
				{
					GameCtrl.Push(new StartSfx("Character_MoveStart"));
				}
				
				if(animationParameter.IndexOf(ANM_TRIGGER_TAKE_BOMB) != -1)
				{
					GameCtrl.Push(new StartSfx("Character_MoveTakeBombEnd"));
				}
				else if(		animationParameter == ANM_TRIGGER_MOVE_FORWARD_NORMAL ||
						animationParameter == ANM_TRIGGER_MOVE_FORWARD_NORMAL_WITH_BOMB)
				{
					if(HasBomb)
					{
						GameCtrl.Push(new StartSfx("Character_MoveEndWithBomb"));
					}
					else
					{
						GameCtrl.Push(new StartSfx("Character_MoveEnd"));
					}
				}
				else
				{
					if(HasBomb)
					{
						GameCtrl.Push(new StartSfx("Character_MoveEndWithRotationAndBomb"));
					}
					else
					{
						GameCtrl.Push(new StartSfx("Character_MoveEndWithRotation"));
					}
				}
			}
		}
		
		/// <summary>
		/// Subtracts energy, clamped at zero; only a full drain hides the shield. Example: 100
		/// minus 30 leaves 70, and the shield stays visible.
		/// </summary>
		public void WeakenShield(float weaknestEnergy)
		{
			_shieldEnergy -= weaknestEnergy;
			
			if(_shieldEnergy < 0)
			{
				_shieldEnergy = 0;
			}
			
			if(_shieldEnergy == 0)
			{
				HideShield();
			}
		}
		
		public void JumpToHexagon(Hexagon hexagon)
		{
            StartForkCoroutine(JumpToHexagonCoroutine(hexagon, "JumpToHexagonEnd"));
		}
		
		/// <summary>
		/// Arcs the character to a hexagon in 0.45 s with height 1.3, moving along a two-point
		/// iTween path inside a temporary container that carries a JumpSimulation. iTween calls the
		/// method named by endMethodCallbackName on this object when done; that method must clear
		/// IsMoving, or the wait loop never ends.
		/// </summary>
		private IEnumerator JumpToHexagonCoroutine(Hexagon hexagon, string endMethodCallbackName)
		{
			IsMoving = true;
			float jumpHeight = 1.3f;
			float duration = 0.45f;
			SetUnitAnimationTrigger("JumpToGame", false);
			GameCtrl.Push(new StartSfx("Character_JumpStart"));
			yield return new WaitForSeconds(0.1f);
			// Captured before the shrink so the shadow can be restored on landing.
			Vector3 shadowScaleOrigin = _shadow.transform.lossyScale;
			iTween.ScaleTo(_shadow, Vector3.zero, duration * 0.1f);
			
			
			Transform parentTmp = transform.parent;
			// With the container at the world origin, local path points equal world points, and
			// the character follows whatever the simulation does to the container.
			GameObject jumpContainer = new GameObject();
			jumpContainer.name = "CharacterJumpingContainer";
			jumpContainer.transform.position = Vector3.zero;
			transform.parent = jumpContainer.transform;
			
			Vector3 direction = (hexagon.transform.position - transform.position);
			direction = Vector3.Normalize(direction);
			transform.forward = direction;
			
			JumpSimulation jumpSimulation = jumpContainer.AddComponent<JumpSimulation>();
			jumpSimulation.StartSimulation(duration, jumpHeight);
			
			
			List<Vector3> path = new List<Vector3>();
			path.Add(transform.position);
			path.Add(hexagon.transform.position);

            iTween.MoveTo(gameObject, iTween.Hash(
				"path", path.ToArray(),
				"easetype", iTween.EaseType.easeInOutSine,
				"time", duration,
				"islocal", true,
				"oncomplete", endMethodCallbackName
				));
			
			// Waits for both the callback clearing IsMoving and the simulation finishing.
			while(IsMoving || jumpSimulation.InProgress)
			{
				yield return null;
			}
			
			iTween.ScaleTo(_shadow, shadowScaleOrigin, 0.1f);
			
			// Restores the original parent and sets ground height on the hexagon; Unit's immediate
			// move then settles the hexagon state.
			transform.parent = parentTmp;
			
			transform.position = new Vector3(
				hexagon.transform.position.x,
				0,
				hexagon.transform.position.z);
			
			MonoBehaviourExtend.Destroy(jumpContainer);
			
			MoveToHexagon(hexagon, true);
			
			CreateJumpDustParticles();
			
			GameCtrl.Push(new StartSfx("Character_JumpEnd"));
		}
		
		#endregion
		
		#region Dock
		
		public void MoveToDock(bool immediately, DockingReason reason)
		{
			// A carried bomb is first handed back for respawn at the current hexagon.
			if(HasBomb)
			{
				PrepareBombForRespawn();
			}
			
			if(reason != DockingReason.POWERUP_ROCKET)
			{
				MoveToHexagon(_dockHexagon, immediately);
				
				transform.rotation = _dockHexagon.transform.rotation;
			}
			else
			{
				// Rocket docking jumps home and finishes in OnRocketDockingEnd.
				StartForkCoroutine(JumpToHexagonCoroutine(_dockHexagon, "OnRocketDockingEnd"));
			}
		}
		#endregion
		
		#region Bomb
		
		/// <summary>
		/// Hands the carried bomb to the detonator and drops it from this character; does nothing
		/// without a bomb.
		/// </summary>
		public void UseBomb(HexDetonator hexDetonator)
		{
			if(!HasBomb)
			{
				return;
			}
			
			hexDetonator.SetAsBombed(this, _bomb);
			_bomb = null;
			
			UnitAnimator.SetBool("HasBomb", false);
		}
		
		public void KeepBombOnHexagon(Hexagon hexagon)
		{
			if(!HasBomb)
			{
				return;
			}
			
			RemoveBomb(hexagon);
		}
		
		/// <summary>
		/// Passes null; what a null hexagon means is up to Bomb.AttachToHexagon.
		/// </summary>
		public void KeepBombOnActualHexagon()
		{
			KeepBombOnHexagon(null);
		}
		
		/// <summary>
		/// PlayerId -1 marks a collectable anyone may take; another player's collectable is
		/// ignored, as are types other than BOMB and POWERUP.
		/// </summary>
		public override void Collect(Collectable collectable, bool fromDock)
		{
			if(collectable.PlayerId != -1 && collectable.PlayerId != PlayerId)
			{
				return;
			}
			
			if(collectable.GetCollectableType == Collectable.CollectableType.BOMB)
			{
				AddBomb(collectable as Bomb, fromDock);
			}
			else if(collectable.GetCollectableType == Collectable.CollectableType.POWERUP)
			{
				TakePowerup(collectable as Powerup, fromDock);
			}
		}
		#endregion
			
		#region Back from bomb idle to normal
		
		public void BackFromHighlightMaterialToNormal()
		{
			SetMaterialForHighlightObjects (MaterialNormal);
		}
		#endregion
		#region HelloAnimations
		
		/// <summary>
		/// Does nothing while frozen. Otherwise it clears a previous cancel and starts the hello
		/// after a random delay of 1 to 2 seconds.
		/// </summary>
		public void ProcessHelloAnimation()
		{
			if(IsFreezed)
			{
				return;
			}
			
			_sayHelloCanceled = false;
			
			StartForkCoroutine(ProcessHelloCoroutine(1f + Random.Range(0f, 1f)));
		}
		
		/// <summary>
		/// The acting player's characters are highlighted at once. After the delay a cancel wins;
		/// otherwise they play SayHello and reset the idle timer. Other characters get an idle
		/// deadline one second in the past and run UpdateRandomIdleAnimation right away, which can
		/// start a random idle.
		/// </summary>
		private IEnumerator ProcessHelloCoroutine(float delay)
		{
			if(_gameController.PlayersController.GetActualPlayer.Id == PlayerId)
			{
				SetMaterialForHighlightObjects(MaterialHighlight);
			}
			else
			{
				SetMaterialForHighlightObjects(MaterialNormal);
			}
			
			if(delay > 0)
			{
				yield return new WaitForSeconds(delay);
			}
			
			if(_sayHelloCanceled)
			{
				_sayHelloCanceled = false;
				yield break;
			}
			
			_actualIdleAnimation = string.Empty;
			
			if(_gameController.PlayersController.GetActualPlayer.Id == PlayerId)
			{
				ResetRandomIdleAnimationDelay();
				SetUnitAnimationTrigger("SayHello", false);
				SetMaterialForHighlightObjects(MaterialHighlight);
				
			}
			else
			{
				_randomIdleDelay = Time.timeSinceLevelLoad - 1;
				UpdateRandomIdleAnimation();
				SetMaterialForHighlightObjects(MaterialNormal);
			}
		}
		
		#endregion
		
		#region Character replacement
		
		/// <summary>
		/// Handler for CUSTOMIZATION_CHARACTER_CHANGED; it skips other players and the current
		/// model, named &lt;characterName&gt;_&lt;PlayerId&gt;. Otherwise it instantiates
		/// Prefabs/Units/Characters/&lt;name&gt;/&lt;name&gt;_&lt;id&gt;, lets it take over, and
		/// destroys this object. Instantiate runs the new Awake at once but Start later, so values
		/// set by ReplaceForCharacter are in place when Start reads them.
		/// </summary>
		public void ReplaceByCharacter(int playerId, string characterName, bool runFromCastle)
		{
			if(playerId != PlayerId || gameObject.name == characterName + "_" + PlayerId)
			{
				return;
			}
			
			string prefabName=  "Prefabs/Units/Characters/" + characterName + "/" + characterName + "_" + PlayerId;
			GameObject character = (GameObject)Instantiate(Resources.Load(prefabName));
			
			valdetix.MonoBehaviourExtend.RemoveCloneFromName(character);
			
			character.GetComponent<Character>().ReplaceForCharacter(this, runFromCastle);
			
			MonoBehaviourExtend.Destroy(gameObject);
		}
		
		/// <summary>
		/// Takes over the old character's hexagon, parent, dock, first-jump state, bomb, shield and
		/// registration, facing +z at ground height. The old selection is cleared so nothing stays
		/// selected on the object about to be destroyed.
		/// </summary>
		public void ReplaceForCharacter(Character oldCharacter, bool runFromCastle)
		{
			oldCharacter.MarkedForReplace = true;
			_runFromCastleAfterModelChange = runFromCastle;
			
			SetGameController(GameController.Get());
			
			Hexagon tmpHexagon = oldCharacter.ActualHexagon;
			tmpHexagon.DettachUnit(oldCharacter);
			ActualHexagon = tmpHexagon;
			ActualHexagon.AttachUnit(this);
			
			transform.parent = oldCharacter.transform.parent;
			transform.position = new Vector3(ActualHexagon.transform.position.x, 0f, ActualHexagon.transform.position.z);
			transform.forward = new Vector3(0f, 0f, 1f);
			
			_dockHexagon = oldCharacter.DockHexagon;
			_jumpFromDockPosition = oldCharacter.JumpFromDockPosition;
			_firstJumpOnPlayground = oldCharacter.FirstJumpOnPlayground;
			
			// AddBomb reparents the bomb into this character's container, so destroying the old
			// object does not take the bomb with it.
			if(oldCharacter.HasBomb)
			{
				AddBomb(oldCharacter.Bomb, oldCharacter.IsDocked);
				SetUnitAnimationTrigger(ANM_TRIGGER_FROM_NORMAL_IDLE_TO_BOMB_IDLE, false);
			}
			
			// Off the dock, Start must not move the character back home.
			if(ActualHexagon != _dockHexagon)
			{
				_skipStartingPositionOnStart = true;
			}
			
			if(oldCharacter.HasShield)
			{
				ActivateShield();
			}

            if (oldCharacter.Selectable.IsSelected)
            {
                Common.GameController.Get().Playground.DeselectAllHexagons();
                oldCharacter.Selectable.Deselect();
            }

            GameController.Get().RemoveCharacterScript(oldCharacter);
			GameController.Get().AddCharacterScript(this);
		}
		#endregion
        #region Running out from castle
        public void RunOutFromCastle()
        {
			StartForkCoroutine(RunOutFromCastleCorountine());
        }
		/// <summary>
		/// Clears every GOE_ child, places the character at the castle's start locator and plays
		/// RunFromCastle. In WaitForDirection it picks a jump from the heading to the dock: below
		/// 20 or from 340 degrees center, 20 to 100 right, above 100 left. It then waits for all
		/// run-out states to end, waits 0.25 s more, and snaps onto the dock if more than 0.15
		/// away.
		/// </summary>
		private IEnumerator RunOutFromCastleCorountine()
		{
			for(int i=0; i<transform.childCount; i++)
			{
				if(transform.GetChild(i).name.IndexOf("GOE_") != -1)
				{
					valdetix.MonoBehaviourExtend.Destroy(transform.GetChild(i).gameObject);
				}
			}
			
			// The freeze effect was among the destroyed children, so its reference is dropped.
			FreezedVisual = null;
			
            _runningFromCastle = true;
			ResetRandomIdleAnimationDelay();
			
			transform.position = new Vector3(_castle.CharacterStartLocator.transform.position.x, _castle.CharacterStartLocator.transform.position.y + 0.01f, _castle.CharacterStartLocator.transform.position.z);
            transform.rotation = _castle.CharacterStartLocator.transform.rotation;

			SetUnitAnimationTrigger("RunFromCastle", false);
			
			while(!IsWaitingForDirectionFromCastle())
			{
				yield return null;
			}
			
			// RotateTowards with a 360-radian step turns forward fully toward the dock direction
			// while keeping forward's length, so the angle below is the whole heading difference.
			Vector3 direction = Vector3.RotateTowards (transform.forward, (_dockHexagon.transform.position - transform.position), 360, 0f );
			
			float angle = Mathf.Atan2(direction.x, direction.z) - Mathf.Atan2(transform.forward.x, transform.forward.z);
			if (angle < 0f) angle += Mathf.PI*2;
			angle = angle * Mathf.Rad2Deg;
			
			// Example: a dock 45 degrees to the right gives 45, which is the right jump.
			if(angle >= 340 || angle < 20)
			{
				SetUnitAnimationTrigger("RunFromCastleCenter", true);
			}
			else if(angle >= 20 && angle < 100)
			{
				SetUnitAnimationTrigger("RunFromCastleRight", true);
			}
			else if(angle > 100 && angle < 340)
			{
				SetUnitAnimationTrigger("RunFromCastleLeft", true);
			}
			
			yield return new WaitForEndOfFrame();
			
			while(IsMoving)
			{
				IsAnmMovingTest();
				yield return null;
			}
			
			while(IsInRunningFromCastleAnimation())
			{
				yield return null;
			}
			
			yield return new WaitForSeconds(0.25f);
			
			if(Vector3.Distance(transform.position, _dockHexagon.transform.position) > 0.15f)
			{
				transform.position = new Vector3(
					_dockHexagon.transform.position.x,
					.01f,
					_dockHexagon.transform.position.z);
			}
			
			_runningFromCastle = false;
		}

		#endregion
		
		#region Unit selection
		
		/// <summary>
		/// Any selection of this player's character cancels hellos on all of that player's
		/// characters and drops their highlight.
		/// </summary>
		private void CharacterSelectedEvent(Character character)
		{
			if(PlayerId == character.PlayerId)
			{
				SetUnitAnimationTrigger("CancelSayHello", false);
				SetMaterialForHighlightObjects(MaterialNormal);
				
				_sayHelloCanceled = true;
			}
		}

		#region Attack hint

		/// <summary>
		/// Reactivates the hint object and restarts its animation.
		/// </summary>
		public void StartAttackHint()
		{
			_attackEnemyHintAnimator.gameObject.SetActive(true);
			_attackEnemyHintAnimator.SetTrigger("Start");
		}
		
		#endregion
		#region Notifications 
		/// <summary>
		/// Refusal animation, using the WithBomb variant while carrying a bomb.
		/// </summary>
		public void RunNoNoAnimation()
		{
			SetUnitAnimationTrigger("NoNo" + (HasBomb ? "WithBomb" : string.Empty), false);
            GameCtrl.Push(new StartSfx("Character_NoNo"));
        }
        #endregion
        #region Putting bomb to catapult anim
        public void ProcessPuttingBombToCatapultAnm()
		{
            SetUnitAnimationTrigger("PutBombToCatapult", false);
        }
		#endregion
		/// <summary>
		/// Hides this character's attack hint when a character of another player loses highlight.
		/// </summary>
		private void CharacterHighlightDisabled(Character character)
		{
			if(PlayerId != character.PlayerId && _attackEnemyHintAnimator.gameObject.activeInHierarchy)
			{
				_attackEnemyHintAnimator.gameObject.SetActive(false);
			}
		}
		
		private void CharacterDeselectedEvent(Character character)
		{
			if(PlayerId != character.PlayerId && _attackEnemyHintAnimator.gameObject.activeInHierarchy)
			{
				_attackEnemyHintAnimator.gameObject.SetActive(false);
			}
		}
		
		/// <summary>
		/// Hexagons are Units, so this reacts when this character's own hexagon is deselected,
		/// removing GOE_ effect children except the freeze visual.
		/// </summary>
		private void UnitDeselected(Unit unit)
		{
			if(unit == ActualHexagon)
            {
                for (int i=0; i<transform.childCount; i++)
                {
                    if(transform.GetChild(i).name == "GOE_Freeze")
                    {
                        continue;
                    }
				
                    if (transform.GetChild(i).name.IndexOf("GOE_") != -1)
				    {
					    valdetix.MonoBehaviourExtend.Destroy(transform.GetChild(i).gameObject);
				    }
                }
            }
        }
        #endregion
				
		void Update()
		{
			UpdateBackFromBombIdle();
			UpdateRandomIdleAnimation();
		}
		
		/// <summary>
		/// Runs only while GameController has no named coroutine running. A character still in the
		/// bomb idle state without a bomb is sent back with RemoveBomb.
		/// </summary>
		private void UpdateBackFromBombIdle()
		{
			if(	_gameController == null ||
				_gameController.RunningCoroutine != string.Empty
				)
			{
				return;
			}
			
			if(_bomb == null)
			{
				if(UnitAnimator.GetCurrentAnimatorStateInfo(0).nameHash == _anmIdleBombState )
				{
					SetUnitAnimationTrigger("RemoveBomb", false);
				}
			}
		}
		
		/// <summary>
		/// Runs every frame, and any blocking condition pushes the deadline forward again. A random
		/// idle therefore needs an uninterrupted quiet stretch: game controller idle, not selected,
		/// not running from the castle, activated, not frozen, no shield, no bomb, no attack or
		/// defence, and no random idle already playing.
		/// </summary>
		private void UpdateRandomIdleAnimation()
		{
			if( _gameController == null ||
				_gameController.RunningCoroutine != string.Empty
				)
			{
				ResetRandomIdleAnimationDelay();
				return;
			}
			
			// Selection wakes a sitting character first, even when a later check returns.
			if(Selectable.IsSelected || ActualHexagon.Selectable.IsSelected)
			{
				if(UnitAnimator.GetCurrentAnimatorStateInfo(0).nameHash == _anmSittingState)
				{
					SetUnitAnimationTrigger("SitToIdle", false);
					ResetRandomIdleAnimationDelay();
					_actualIdleAnimation = string.Empty;
				}
			}
			
			if(_runningFromCastle || !_activated || IsFreezed || HasShield)
			{
				ResetRandomIdleAnimationDelay();
				return;
			}
			
			// Selection also cancels a random idle that is playing, except the sitting state.
			if(Selectable.IsSelected || ActualHexagon.Selectable.IsSelected)
			{
				if(_actualIdleAnimation != string.Empty)
				{
					if(UnitAnimator.GetCurrentAnimatorStateInfo(0).nameHash != _anmSittingState)
					{
						SetUnitAnimationTrigger("CancelRandomizedIdle", false);
						_actualIdleAnimation = string.Empty;
						
						ResetRandomIdleAnimationDelay();
						return;
					}
				}
			}
			
			// Back in plain idle means the random idle has finished.
			if(UnitAnimator.GetCurrentAnimatorStateInfo(0).nameHash == _anmIdleState && _actualIdleAnimation != string.Empty)
			{
				_actualIdleAnimation = string.Empty;
			}
			
			if(_actualIdleAnimation != string.Empty)
			{
				ResetRandomIdleAnimationDelay();
				return;
			}
			
			if( _randomIdleDelay == -1 ||
			    HasBomb ||
				Selectable.IsSelected || ActualHexagon.Selectable.IsSelected ||
				DefenceInProgress || AttackInProgress)
			{
				ResetRandomIdleAnimationDelay();
				return;
			}
			
			// The acting player's characters pick IdleGeneric_0 to IdleGeneric_3, because integer
			// Random.Range excludes its maximum; the other characters use IdleGeneric_4.
			if(_randomIdleDelay < Time.timeSinceLevelLoad)
			{
				int charactersCount				=	4;    //	Kickstarter Choice, Ok
				
				_actualIdleAnimation = "IdleGeneric_" + Random.Range(0, charactersCount);
				
				if(_gameController.PlayersController.GetActualPlayer.Id != PlayerId)
				{
					_actualIdleAnimation = "IdleGeneric_4";														//	Kickstarter Choice, Ok
				}
				
				SetUnitAnimationTrigger(_actualIdleAnimation, false);
				
				ResetRandomIdleAnimationDelay();
			}
		}
		
		/// <summary>
		/// Example: at time 100, an acting-player character gets a deadline between 110 and 130,
		/// and other characters get one between 103 and 105. Without a game controller the longer
		/// range applies.
		/// </summary>
		private void ResetRandomIdleAnimationDelay()
		{
			float min = 10;
			float max = 30;
			
			if(_gameController != null && _gameController.PlayersController.GetActualPlayer.Id != PlayerId)
			{
				min = 3;
				max = 5;
			}
			
			_randomIdleDelay = Time.timeSinceLevelLoad + Random.Range(min, max);
		}
		
		#region Sword trail

		private void RemoveSwordTrail()
		{
            StartForkCoroutine(RemoveSwordTrailsCoroutine());
		}

        /// <summary>
        /// Removes the trail 10 s later only if it is still the current one; a newer trail made in
        /// between is left alone.
        /// </summary>
        private IEnumerator RemoveSwordTrailsCoroutine()
        {
            WeaponTrail swordTrail = _swordTrail;
            if (swordTrail == null)
            {
                yield break;
            }

            yield return new WaitForSeconds(10f);

            if (_swordTrail == swordTrail)
            {
                RemoveSwordTrailImmediately();
            }
        }

        /// <summary>
        /// Unregisters from the trail controller before destroying the trail object.
        /// </summary>
        private void RemoveSwordTrailImmediately()
        {
            if (_swordTrail == null)
            {
                return;
            }
            
            _trailsCtrl.RemoveTrail(_swordTrail);
            Destroy(_swordTrail.gameObject);
            _swordTrail = null;
        }
        #endregion
		
		#region Attack/defence
		
		/// <summary>
		/// Plays the attack and waits each frame until _anmNotification's x scale reaches 2.0, then
		/// plays the hit sound and starts the target's defence. It ends once the target's defence
		/// is done and this character is idle; if nothing scales _anmNotification, the wait never
		/// ends.
		/// </summary>
		private IEnumerator StartAttackCoroutine(Character target, string attackAnimationTriggerName)
		{
			AttackInProgress = true;
			
			SetUnitAnimationTrigger(attackAnimationTriggerName, true);
			
			while(AnmNotificationValue < ANM_NOTIFICATION_GENERIC)
			{
				yield return null;
			}
																		
			GameCtrl.Push(new StartSfx("Attack"));
			
			target.StartDefence(this, "Defence_0");
			
			while(target.DefenceInProgress || !IsInIdle())
			{
				yield return null;
			}
			
			IsMoving = false;
			
			AttackInProgress = false;
		}
		
		private IEnumerator StartDefenceCoroutine(Character attacker, string defenceAnimationTriggerName)
		{
			DefenceInProgress = true;
			
            // A shield absorbs the hit: the flag clears at once and nothing else happens, which
            // releases the attacker.
            if (HasShield)
            {
                DefenceInProgress = false;
                yield break;
            }

            // Death sequence: a bomb of this player on the hexagon moves to the nearest NORMAL
            // hexagon, a freeze ends, the effects spawn in GObjects, and the character is sent to
            // the dock. It is released for the attacker at the effect's checkpoint and runs out of
            // the castle 1.5 s later.
            _dockingSequenceInProgress = true;
			
			Bomb bomb = ActualHexagon.AttachedUnit<Bomb>();
			
			if(bomb != null && bomb.PlayerId == PlayerId)
			{
				Hexagon hex = GameController.Get().Playground.GetNearestHexagon(transform.position, Hexagon.HexagonType.NORMAL, false);
				bomb.AttachToHexagon(hex);
			}
			
			if(IsFreezed)
			{
				IsFreezed = false;
			}
			
			GameObject gobjectsContainer = GameObject.Find("GObjects");

            // Executed immediately without a coroutine so Result and its DeadCharacter component
            // can be read at once.
            StartGOEffect action = new StartGOEffect("GOE_deadCharacter", gobjectsContainer.transform, transform.position);
            action.UseCoroutine = false;
            action.ExecuteImmediately = true;
            GameCtrl.Push(action);
            StartGOEffectResult result = action.Result as StartGOEffectResult;
            GameObject goeObj = result.EffectObject;

			GOE.DeadCharacter goeEffect = goeObj.GetComponent<GOE.DeadCharacter>();
			
            GameObject startParticlesObj = (GameObject)Instantiate(Resources.Load("Prefabs/Particles/DeadCharacterParticles"));

            startParticlesObj.transform.position = new Vector3(transform.position.x, transform.position.y + 0.2f, transform.position.z);
            startParticlesObj.transform.parent = gobjectsContainer.transform;

            MoveToDock(true, DockingReason.UNDEFINED);
			
			// Far below the board, out of sight while the death effect plays.
			transform.position = new Vector3(0,-1000,0);
						
			while(!goeEffect.AnimationCheckpointReached)
			{
				yield return null;
			}
			
			DefenceInProgress = false;
			
			yield return new WaitForSeconds(1.5f);
			
			transform.position = _castle.transform.position;
			RunOutFromCastle();
			
			while(_runningFromCastle)
			{
				yield return null;
			}

            // After the run-out, birth particles appear at the dock, and the death particles are
            // removed.
            GameObject inDockParticlesObj = (GameObject)Instantiate(Resources.Load("Prefabs/Particles/BornCharacterParticles"));

            inDockParticlesObj.transform.position = new Vector3(transform.position.x, transform.position.y + 0.2f, transform.position.z);
            inDockParticlesObj.transform.parent = gobjectsContainer.transform;
			
			Destroy(startParticlesObj);
			StartForkCoroutine(DelayedDestroyCoroutine(2, inDockParticlesObj));
		}
		#endregion
		
		private IEnumerator StartFirstIdleCoroutine(float delay)
		{
			yield return new WaitForSeconds(delay);
		}
		
		/// <summary>
		/// When this player's turn begins the shield drains fully, and when this player's turn ends
		/// any freeze on the character lifts.
		/// </summary>
		private void PlayerChanged(Player previousPlayer, Player newPlayer)
		{
			if(newPlayer.Id == PlayerId)
			{
				WeakenShield(SHIELD_ENERGY_MAX);
			}
			
			if(IsFreezed && previousPlayer.Id == PlayerId)
			{
				IsFreezed = false;
			}
		}

		/// <summary>
		/// Holds at most one bomb, so a second is ignored. The bomb is collected, detached from its
		/// hexagon and parented at the container's origin before AddToHands.
		/// </summary>
		private void AddBomb(Bomb bomb, bool fromDock)
		{
			if(HasBomb)
			{
				return;
			}
			
			_bomb = bomb;
			UnitAnimator.SetBool("HasBomb", true);
			
			_bomb.Collect(this, false);
			
			if ( _bomb.ActualHexagon != null )
			{
				_bomb.ActualHexagon.DettachUnit(_bomb);
			}
			
			_bomb.ActualHexagon			= null;
			_bomb.transform.parent		= _bombContainer.transform;
			_bomb.transform.localPosition= Vector3.zero;
			
			_bomb.AddToHands();
            GameCtrl.Push(new StartSfx("Collect_Charge"));
        }
				
		private void TakePowerup(Powerup powerup, bool fromDock)
		{
			powerup.Collect(this, fromDock);
		}
		
		/// <summary>
		/// Hands the bomb back with the current hexagon for respawn and clears the Animator's
		/// HasBomb bool.
		/// </summary>
		private void PrepareBombForRespawn()
		{				
			if(!HasBomb)
			{
				return;
			}

			_bomb.PrepareForRespawn(ActualHexagon);
			_bomb = null;
			
			UnitAnimator.SetBool("HasBomb", false);
		}
		
		/// <summary>
		/// Takes the bomb out of the hands, puts it on the given hexagon and clears the Animator's
		/// HasBomb bool.
		/// </summary>
		private void RemoveBomb(Hexagon hexagon)
		{				
			if(!HasBomb)
			{
				return;
			}
			
			_bomb.RemoveFromHands();
			_bomb.AttachToHexagon(hexagon);
			_bomb = null;
			
			UnitAnimator.SetBool("HasBomb", false);
		}
		
		/// <summary>
		/// iTween oncomplete target for JumpToHexagon, reached by name only; clearing IsMoving ends
		/// the jump coroutine's wait.
		/// </summary>
		private void JumpToHexagonEnd()
		{
			MoveToHexagon(ActualHexagon, true);
			
			transform.rotation = ActualHexagon.transform.rotation;
			
			IsMoving = false;
		}
		
		/// <summary>
		/// iTween oncomplete target for rocket docking, reached by name only; it snaps onto the
		/// dock with the dock's rotation.
		/// </summary>
		private void OnRocketDockingEnd()
		{
			MoveToHexagon(_dockHexagon, true);
			
			transform.rotation = _dockHexagon.transform.rotation;
			
			IsMoving = false;
		}
		
		/// <summary>
		/// iTween oncomplete target for the jump off the dock. The first such jump shows a tutorial
		/// hint when the acting player is human and owns this character. Then, unless a powerup
		/// lies on the landing hexagon or the character is not activated, PlayersCtrlProcessMove is
		/// queued.
		/// </summary>
		private void OnJumpToHexagonFromDockEnd()
		{
			if(_firstJumpOnPlayground)
			{
				if(!GameController.Get().PlayersController.GetActualPlayer.IsAI && PlayerId == GameController.Get().PlayersController.GetActualPlayer.Id)
				{
					FingerPush.Data data = new FingerPush.Data(FingerPush.VisualType.UNDER_CHARACTER);
					StartGOEffect action = new StartGOEffect("GOE_TutorialFirstJumpPush", gameObject.transform, Vector3.zero, data);
					action.UseCoroutine = false;
					action.ExecuteImmediately = true;
					GameCtrl.Push(action);

					var startGOEffectResult = action.Result as StartGOEffectResult;
	                if (startGOEffectResult != null) _tutorialFirstJumpPushObj = startGOEffectResult.EffectObject;
				}
				
				_firstJumpOnPlayground = false;
			}
			
			MoveToHexagon(ActualHexagon, true);
			IsMoving = false;
			
			if(ActualHexagon.AttachedUnit<Powerup>() == null && _activated)
			{
				GameCtrl.Push(new PlayersCtrlProcessMove());
			}
		}
		
		private void CreateJumpDustParticles()
		{
			_jumpingDustParticles.Play();
		}
		
		/// <summary>
		/// The slam sound plays only when the shield was not already visible.
		/// </summary>
		private void ShowShield()
		{
			if(!_shieldVisual.activeInHierarchy)
			{
				GameCtrl.Push(new StartSfx("Shield_Slam", true));
			}
			
			_shieldVisual.SetActive(true);
		}
		
		private void HideShield()
		{
			_shieldVisual.SetActive(false);
		}

        public GameObject WeaponsLocator => _weaponsLocator;

        /// <summary>
        /// Looked up on every access through the GameController singleton.
        /// </summary>
        public bool IsAI
		{
			get
			{
				Player player = GameController.Get().PlayersController.GetPlayer( PlayerId );
				return player.IsAI;
			}
		}
		
		/// <summary>
		/// Treats the locator's first child as the weapon and returns null when the locator has no
		/// children.
		/// </summary>
		private GameObject GetWeaponObj()
		{
            if (_weaponsLocator.transform.childCount == 0)
            {
                return null;
            }

			return _weaponsLocator.transform.GetChild(0).gameObject;
		}
		#endregion
	}
}
