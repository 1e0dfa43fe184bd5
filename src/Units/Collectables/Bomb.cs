/*
 * Controls a player's bomb on the hex playground. It creates the bomb from a per-player prefab,
 * attaches it to a hexagon, and switches its visuals between lying on the board and being held. It
 * can also park the bomb off the board until Respawn finds a free hexagon for it. Start must run
 * before AttachToHexagon or PrepareForRespawn, because it records the parent object that both use
 * as the bombs container. Start also subscribes to character messages, where deselect and
 * highlight-off hide the take-bomb hint, and OnDestroy unsubscribes only if Start did.
 */
using UnityEngine;
using Common;
using Playground.Hexagons;
using System.Collections.Generic;
using valdetix;
using valdetix.Utils;
using Actions;
using GOE;

namespace Units.Collectables
{
	public class Bomb : Collectable
	{
		private class RespawnData
		{
			public Hexagon OldHexagon;
		}

		[SerializeField]
		Animator _takeBombHintAnimator;

		[SerializeField]
		[HideInInspector]
		Vector3 _chargeVisualLocalOffset;

		[SerializeField]
		[HideInInspector]
		GameObject _shadow;

		[HideInInspector]
		[SerializeField]
		GameObject _chargeVisual;

		Hexagon _nearestHexagon;
		GameObject _bombsContainer;
		/// <summary>
		/// Full-path hash of the jumping-hint state. It is compared with layer 0's current state so
		/// the trigger is not sent again while that state is already playing.
		/// </summary>
		int _anmJumpingHintState = Animator.StringToHash("Base Layer.JumpingHint");
		bool _messagesRegistered;
		RespawnData _respawnData;

		public bool PreparedForRespawn { get; set; }

		/// <summary>
		/// Creates bomb instance at given position and returns it.
		/// </summary>
		public static Bomb CreateBomb(int playerId, Vector3 position)
		{
			// The prefab path ends in the player id, so each player id needs its own prefab;
			// player 1 loads Bomb_1.
			GameObject bombObject = (GameObject)Instantiate(Resources.Load("Prefabs/Units/Collectables/Bomb_" + playerId));
			bombObject.transform.position = position;
			valdetix.Utils.Tools.RemoveCloneFromName(bombObject);
			GameObject parent = GameObject.Find("GObjects/Bombs");
			bombObject.transform.parent = parent.transform;

			return bombObject.GetComponent<Bomb>();
		}

		public void AttachToHexagon(Hexagon hexagonForAttach)
		{
			if (hexagonForAttach == null)
			{
				// With no hexagon given, the nearest NORMAL hexagon to the bomb's current position
				// is used.
				hexagonForAttach = GameController.Get().Playground.GetNearestHexagon(transform.position, Hexagon.HexagonType.NORMAL, false);
			}
			hexagonForAttach.AttachUnit(this);
			transform.parent = _bombsContainer.transform;
			// x and z come from the hexagon's world position and y from the container's world
			// position, and the result is set as a local position under the container.
			transform.localPosition = new Vector3(hexagonForAttach.transform.position.x, _bombsContainer.transform.position.y, hexagonForAttach.transform.position.z);
			ActualHexagon = hexagonForAttach;
		}

		public void FindStartingHexagon(List<Hexagon> hexagons)
		{
			// ActualHexagon stays unchanged when no matching hexagon is found.
			Hexagon hexagon = Playground.PlayArea.GetNearestHexagon(hexagons, gameObject.transform.position, Hexagon.HexagonType.NORMAL, false);
			if (hexagon != null)
			{
				ActualHexagon = hexagon;
			}
		}

		public void AddToHands()
		{
			_shadow.SetActive(false);
			// While the bomb is held, the charge visual sits at the pivot origin; RemoveFromHands
			// restores the offset recorded in Start.
			_chargeVisual.transform.localPosition = Vector3.zero;
			UnitAnimator.SetTrigger("AddToHand");

			if (_takeBombHintAnimator.gameObject.activeInHierarchy)
			{
				_takeBombHintAnimator.StopPlayback();
				_takeBombHintAnimator.gameObject.SetActive(false);
			}
		}

		public void PrepareForRespawn(Hexagon actualHexagon)
		{
			_respawnData = new RespawnData();
			_respawnData.OldHexagon = actualHexagon;

			RemoveFromHands();
			transform.parent = _bombsContainer.transform;
			// Parks the bomb far below the board until Respawn. The old hexagon is kept so it can
			// be tried first.
			transform.position = new Vector3(0, -10000, 0);
			PreparedForRespawn = true;
		}

		public void Respawn()
		{
			// Without a prior PrepareForRespawn this returns at once, so _respawnData is only read
			// after it has been set.
			if (!PreparedForRespawn)
			{
				return;
			}

			// look for normal hexagon where bomb can be attahced, if there is no one, put it to the starting hexagon
			if (_respawnData.OldHexagon.Definition.HexagonType == Playground.Hexagons.Hexagon.HexagonType.NORMAL && _respawnData.OldHexagon.AttachedUnits.Count == 0)
			{
				AttachToHexagon(_respawnData.OldHexagon);
			}
			else
			{
				bool hexagonFound = false;
				// Neighbors are tried in list order, and the first empty NORMAL one is used.
				foreach (Hexagon possibleHexagon in _respawnData.OldHexagon.NeighborsHexagons)
				{
					if (possibleHexagon.Definition.HexagonType == Playground.Hexagons.Hexagon.HexagonType.NORMAL && possibleHexagon.AttachedUnits.Count == 0)
					{
						AttachToHexagon(possibleHexagon);
						hexagonFound = true;
						break;
					}
				}
				if (!hexagonFound)
				{
					// Fallback: the nearest NORMAL hexagon, measured from the parked position (0,
					// -10000, 0) unless the bomb was moved in the meantime.
					AttachToHexagon(null);
				}
			}

			// respawn VFX
			GameCtrl.Push(new StartGOEffect("GOE_bombRespawn", gameObject.transform, Vector3.zero));
			PreparedForRespawn = false;
		}

		public void RemoveFromHands()
		{
			UnitAnimator.SetTrigger("RemoveFromHand");
			_shadow.SetActive(true);
			_chargeVisual.transform.localPosition = _chargeVisualLocalOffset;
			transform.eulerAngles = Vector3.zero;
		}

		public void TakeBombHintEnd()
		{
			_takeBombHintAnimator.gameObject.SetActive(false);
		}

		public void ProcessJumpingHint()
		{
			Common.PlayersController.Player player = GameController.Get().PlayersController.GetActualPlayer;
			// The hint is shown only on the turn of a human player who owns this bomb.
			if (player.Id == PlayerId && player.IsAI == false)
			{
				_takeBombHintAnimator.gameObject.SetActive(true);
				_takeBombHintAnimator.SetTrigger("Start");

				if (UnitAnimator.GetCurrentAnimatorStateInfo(0).nameHash == _anmJumpingHintState)
				{
					return;
				}

				UnitAnimator.SetTrigger("JumpingHint");
			}
		}

		protected override void DoCollect(Units.Characters.Character character, bool fromDock)
		{
			// Collecting a bomb only pushes the follow-up action; the bomb object stays in place.
			ProcessMoveWithPrioritizedActionTest(fromDock);
		}

		protected override void Start()
		{
			base.Start();

			_takeBombHintAnimator.gameObject.SetActive(false);

			MessengerGlobal<Units.Characters.Character>.AddListener("CHARACTER_SELECTED", CharacterSelectedEvent);
			MessengerGlobal<Units.Characters.Character>.AddListener("CHARACTER_DESELECTED", CharacterDeselectedEvent);
			MessengerGlobal<Units.Characters.Character>.AddListener("CHARACTER_HIGHLIGHT_DISABLED", CharacterHighlightDisabled);
			// Lets OnDestroy skip listener removal for a bomb that was destroyed before Start ran.
			_messagesRegistered = true;

			PreparedForRespawn = false;
			// The parent at Start becomes the container that AttachToHexagon and PrepareForRespawn
			// reparent to; CreateBomb places new bombs under GObjects/Bombs.
			_bombsContainer = gameObject.transform.parent.gameObject;

			if (ActualHexagon == null)
			{
				// The raycast is used only if FindStartingHexagon or AttachToHexagon has not
				// already set a hexagon.
				ActualHexagon = Common.Tools.GetRaycastedHexagon(gameObject);
			}
			ActualHexagon.AttachUnit(this);

			GameObject pivot = gameObject.transform.Find("Visuals").gameObject;

			// cache
			if (_chargeVisual == null)
			{
				// The hidden serialized references may already be filled in the prefab. Only when
				// they are missing are Charge and shadow looked up under Visuals, and the charge's
				// resting offset recorded for RemoveFromHands.
				_chargeVisual = pivot.transform.Find("Charge").gameObject;
				_shadow = pivot.transform.Find("shadow").gameObject;
				_chargeVisualLocalOffset = _chargeVisual.transform.localPosition;
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (_messagesRegistered)
			{
				MessengerGlobal<Units.Characters.Character>.RemoveListener("CHARACTER_SELECTED", CharacterSelectedEvent);
				MessengerGlobal<Units.Characters.Character>.RemoveListener("CHARACTER_DESELECTED", CharacterDeselectedEvent);
				MessengerGlobal<Units.Characters.Character>.RemoveListener("CHARACTER_HIGHLIGHT_DISABLED", CharacterHighlightDisabled);
			}
		}

		/// <summary>
		/// Empty: selecting a character changes nothing on the bomb.
		/// </summary>
		void CharacterSelectedEvent(Units.Characters.Character character)
		{
		}

		void CharacterDeselectedEvent(Units.Characters.Character character)
		{
			TakeBombHintEnd();
		}

		void CharacterHighlightDisabled(Units.Characters.Character character)
		{
			TakeBombHintEnd();
		}
	}
}
