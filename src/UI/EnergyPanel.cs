/*
 * Shows an energy bar whose slots empty one per processed move, and shows or hides it through
 * animator triggers driven by global messages. PanelState's four values decide how Show and Hide
 * act. Reversing a half-finished transition completes it at once. Hide completion and the
 * controller start message both refill the slots in the current player's colour. A flag makes
 * repeated listener adds and removes do nothing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.UI;

namespace UI
{
	public class EnergyPanel : valdetix.MonoBehaviourExtend
	{
		private const float MOVING_SPEED = 0.5f;

		/// <summary>
		/// Its direct child named "Fill" gives the Image, and every ParticleSystem under a direct
		/// child named "Particles" is collected. Reset and Decrement read Fill with no null check,
		/// so each slot needs a Fill child.
		/// </summary>
		private class Slot
		{
			GameObject _slotObject;

			Image _fill;
			List<ParticleSystem> _particles;
			public bool Spent { get; set; }
			

			public Slot(GameObject slotObject)
			{
				_slotObject = slotObject;
				_particles = new List<ParticleSystem>();

				for (int i = 0; i < slotObject.transform.childCount; i++)
				{
					GameObject obj = slotObject.transform.GetChild(i).gameObject;
					if (obj.name == "Fill")
					{
						_fill = slotObject.transform.GetChild(i).GetComponent<Image>();
					}
					else if (obj.name == "Particles")
					{
						ParticleSystem[] particles = obj.GetComponentsInChildren<ParticleSystem>();
						for (int x = 0; x < particles.Length; x++)
						{
							_particles.Add(particles[x]);
						}
					}
				}
			}

			public GameObject SlotObject
			{
				get { return _slotObject; }
			}

			public Image Fill
			{
				get { return _fill; }
			}

			public List<ParticleSystem> Particles
			{
				get { return _particles; }
			}

			public void PlayParticles()
			{
				for (int i = 0; i < Particles.Count; i++)
				{
					Particles[i].Play();
				}
			}
		}

		public enum State
		{
			SHOW,
			SHOW_IN_PROGRESS,
			HIDE,
			HIDE_IN_PROGRESS
		}

		[SerializeField] Animator _animator;
		[SerializeField] Image _timeFilledImage;
		[SerializeField] List<GameObject> _slotsObjects;

		List<Slot> _slots;

		/// <summary>
		/// Only SHOW and HIDE are accepted; Awake asserts on the in-progress values.
		/// </summary>
		[SerializeField] State _startingState;

		bool _listenersRegistered;

		Common.GameController _gameController;

		
		public State PanelState {get; private set;}

		/// <summary>
		/// Refills every slot and clears Spent, colouring the slots and the time image with the
		/// current player's colour.
		/// </summary>
		public void Reset()
		{
			StopAllCoroutines();

			var player = Common.GameController.ActualPlayer();

			for (int i = 0; i < _slots.Count; i++)
			{
				_slots[i].Fill.gameObject.SetActive(true);
				_slots[i].Spent = false;
				_slots[i].Fill.color = player.GetColor;
			}
			_timeFilledImage.color = player.GetColor;

		}

		/// <summary>
		/// Listeners are added in Awake, removed in OnDisable and added back in OnEnable.
		/// </summary>
		void Awake()
		{
			AddListeners();
			// Created here but filled in Start, so a Decrement before Start finds no slots.
			_slots = new List<Slot>();
			PanelState = _startingState;

			switch(PanelState)
			{
				case State.HIDE:
					break;
				case State.SHOW:
					break;
				default:
					Debug.Assert(false, "UI.Energypanel.Awake() - Unsuported starting state (" + _startingState + ")", false);
					break;

			}
		}

		void Start()
		{
			// Only entries named exactly "Slot" become slots, and their list order is the order
			// Decrement spends them in.
			for (int i = 0; i < _slotsObjects.Count; i++)
			{
				if (_slotsObjects[i].name == "Slot")
				{
					_slots.Add(new Slot(_slotsObjects[i]));
				}
			}
		}

		/// <summary>
		/// Ignored once the game has finished. This throws if no game controller was
		/// set up before a show message arrives.
		/// </summary>
		void Show(bool value)
		{
			if (_gameController.State == (int)Common.GameController.ControllerState.GAME_FINISHED) return;

			// From HIDE it starts the show. From HIDE_IN_PROGRESS it stops the pending hide
			// completion and runs it at once, which also refills the slots, then shows. SHOW and
			// SHOW_IN_PROGRESS are left alone.
			if (PanelState == State.HIDE)
			{
				PanelState = State.SHOW_IN_PROGRESS;

				_animator.SetTrigger("Show");
			}
			else if (PanelState == State.HIDE_IN_PROGRESS)
			{
				iTween.StopByName("OnHideCompleted");
				OnHideCompleted();	
				PanelState = State.SHOW_IN_PROGRESS;
					
				_animator.SetTrigger("Show");
			}
		}
		
		void Hide(bool value)
		{
			// Mirror of Show: from SHOW_IN_PROGRESS it stops the pending show completion and sets
			// SHOW before hiding; HIDE and HIDE_IN_PROGRESS are left alone.
			if (PanelState == State.SHOW)
			{
				PanelState = State.HIDE_IN_PROGRESS;

				_animator.SetTrigger("Hide");
			}
			else if (PanelState == State.SHOW_IN_PROGRESS)
			{
				iTween.StopByName("OnShowCompleted");
				OnShowCompleted();
				PanelState = State.HIDE_IN_PROGRESS;

				_animator.SetTrigger("Hide");
			}
		}

		/// <summary>
		/// Uses the first slot that still has a fill and is not spent yet. The fill hides after
		/// MOVING_SPEED seconds, while particles play at once.
		/// </summary>
		void Decrement()
		{
			for (int i = 0; i < _slots.Count; i++)
			{
				// Spent marks the slot at once, so a second move within MOVING_SPEED takes the next one.
				if (_slots[i].Fill.gameObject.activeInHierarchy && !_slots[i].Spent)
				{
					_slots[i].Spent = true;
					StartForkCoroutine(DeactivateFill(_slots[i].Fill.gameObject));
					_slots[i].PlayParticles();
					break;
				}
			}
		}

		/// <summary>
		/// The slot stays Spent until Reset, even after its fill hides.
		/// </summary>
		IEnumerator DeactivateFill(GameObject fillObj)
		{
			yield return new WaitForSeconds(MOVING_SPEED);

			fillObj.SetActive(false);
		
			yield break;
		}

		void OnEnable()
		{
			AddListeners();
		}

		void OnDestroy()
		{
			RemoveListeners();
		}

		void OnDisable()
		{
			RemoveListeners();
		}

		/// <summary>
		/// The flag goes up before subscribing, so a second call adds no duplicate listeners.
		/// </summary>
		void AddListeners()
		{
			if (_listenersRegistered)
				return;

			_listenersRegistered = true;

			MessengerGlobal<Common.PlayersController.Player,Common.PlayersController.Player>.AddListener("COMMON_PLAYER_CHANGED_START", PlayerChangedStart);
			MessengerGlobal<Common.PlayersController.Player,Common.PlayersController.Player>.AddListener("COMMON_PLAYER_CHANGED_END", PlayerChangedEnd);
			MessengerGlobal<bool,bool>.AddListener("COMMON_MOVE_PROCESSED", MoveProcessed);
			MessengerGlobal<int>.AddListener("COMMON_GAME_CONTROLLER_STARTED", GameControllerStarted);
			MessengerGlobal<bool>.AddListener("INGAME_PAUSE", EnergyPanelPause);
			MessengerGlobal<bool>.AddListener("INGAME_UNPAUSE", EnergyPanelUnpause);
			MessengerGlobal<bool>.AddListener("SHOW_ENERGY_BAR", Show);
			MessengerGlobal<bool>.AddListener("HIDE_ENERGY_BAR", Hide);
		}

		/// <summary>
		/// OnDisable and OnDestroy both call this; the cleared flag makes the second call do
		/// nothing.
		/// </summary>
		void RemoveListeners()
		{
			if (_listenersRegistered == false)
				return;

			_listenersRegistered = false;

			MessengerGlobal<Common.PlayersController.Player,Common.PlayersController.Player>.RemoveListener("COMMON_PLAYER_CHANGED_START", PlayerChangedStart);
			MessengerGlobal<Common.PlayersController.Player,Common.PlayersController.Player>.RemoveListener("COMMON_PLAYER_CHANGED_END", PlayerChangedEnd);
			MessengerGlobal<bool,bool>.RemoveListener("COMMON_MOVE_PROCESSED", MoveProcessed);
			MessengerGlobal<int>.RemoveListener("COMMON_GAME_CONTROLLER_STARTED", GameControllerStarted);
			MessengerGlobal<bool>.RemoveListener("INGAME_PAUSE", EnergyPanelPause);
			MessengerGlobal<bool>.RemoveListener("INGAME_UNPAUSE", EnergyPanelUnpause);
			MessengerGlobal<bool>.RemoveListener("SHOW_ENERGY_BAR", Show);
			MessengerGlobal<bool>.RemoveListener("HIDE_ENERGY_BAR", Hide);
		}

		/// <summary>
		/// Show and Hide call these directly when they reverse a half-finished transition.
		/// </summary>
		void OnShowCompleted()
		{
			PanelState = State.SHOW;
		}

		void OnHideCompleted()
		{
			PanelState = State.HIDE;

			Reset();
		}



		/// <summary>
		/// The bar hides at a player change start and at pause, and shows at the change end and at
		/// unpause, all through Show and Hide's state checks.
		/// </summary>
		void PlayerChangedStart(Common.PlayersController.Player previousPlayer, Common.PlayersController.Player newPlayer)
		{
			Hide(true);
		}

		void PlayerChangedEnd(Common.PlayersController.Player previousPlayer, Common.PlayersController.Player newPlayer)
		{
			Show(true);
		}

		void EnergyPanelPause(bool value)
		{
			Hide(true);
		}

		void EnergyPanelUnpause(bool value)
		{
			Show(true);
		}

		/// <summary>
		/// Every processed move spends one slot, whatever its flags.
		/// </summary>
		void MoveProcessed(bool playerChanged, bool timeIsUp)
		{
			Decrement();
		}

		/// <summary>
		/// Only sequence 2 acts: it caches the controller, refills the slots, and shows the bar
		/// unless the config is in tutorial mode.
		/// </summary>
		void GameControllerStarted(int sequence)
		{
			if (sequence == 2)
			{
				InitGameController();
				Reset();
				if (!Common.Config.Instance.IsTutorial)
					Show(true);
			}

		}

		void InitGameController()
		{
			// Later calls keep the first controller fetched.
			if (_gameController != null)
				return;


			_gameController = Common.GameController.Get();

		}
	}

}
