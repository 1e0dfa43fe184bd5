/*
 * Plays a computer-controlled player's turn by sending simulated screen touches to characters and
 * hexagons. ProcessMove starts ProcessTurnCorountine, which runs one ProcessMovementCoroutine pass
 * at a time while the player has moves left and no player-change message has stopped it. Each pass
 * first runs ProcessOverviewCoroutine, which selects every own character in turn and stores the
 * hexagons the playground highlights for it in an Overview. The pass then picks a character and
 * target in this order: bombing, picking up a bomb, an enemy carrying a bomb, any enemy, a
 * powerup, a portal, and finally a general movement target. A targeted action waiting for targets
 * is answered through GetTargetedActionTarget, and the helpers all share _actualCharacter and
 * _overviews.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using valdetix;
using Common;
using Playground.Hexagons;
using Units;
using Units.Characters;
using Units.Collectables;
using Actions.Targeted;
using System.Linq;
using Touches;

namespace AI
{
	/// <summary>
	/// Start must run before the first turn, because it creates _overviews and
	/// ProcessOverviewCoroutine uses that list without a null check.
	/// </summary>
	public class AIPlayer : MonoBehaviourExtend
	{
		#region MEMBERS
		/// <summary>
		/// Both fields are assigned on each accepted ProcessMove call and read by the helpers
		/// without null checks, so no coroutine here may start before ProcessMove.
		/// </summary>
		GameController _gameController;
		PlayersController.Player _player;

		/// <summary>
		/// Character chosen for the current pass. While it is non-null, a new pass only answers
		/// pending targeted actions and moves nothing. It is cleared at the end of a pass, or when
		/// selection or targeting fails.
		/// </summary>
		Character _actualCharacter;
		/// <summary>
		/// Checked only between movement passes, so a pass that is already running completes before
		/// the turn loop exits.
		/// </summary>
		bool _stopped;

		/// <summary>
		/// Holds one Overview per own character. ProcessOverviewCoroutine refreshes it at the start
		/// of every pass and keeps each entry's move history between passes.
		/// </summary>
		List<Overview> _overviews;
		#endregion

		#region PROPERTIES
		/// <summary>
		/// Set and cleared inside ProcessTurnCorountine. ProcessMove ignores calls while it is
		/// true, so only one turn loop runs at a time.
		/// </summary>
		public bool InProgress { get; private set; }
		#endregion

		#region FUNCTIONS
		public void ProcessMove (GameController gameController, PlayersController.Player player)
		{
			// A call during a running turn is dropped whole: the controller and player are not
			// replaced either.
			if (InProgress) {
				return;
			}

			this._gameController = gameController;
			this._player = player;

			_stopped = false;
			StartForkCoroutine (ProcessTurnCorountine ());
		}

		void Start ()
		{
			// The matching RemoveListener in OnDestroy has to use the same message name and
			// delegate, or the handler stays registered after the object is gone.
			MessengerGlobal<bool,bool>.AddListener ("COMMON_MOVE_PROCESSED", MoveProcessed);
			_overviews = new List<Overview>();


		}

		void Stop()
		{
			_stopped = true;
		}

		void OnDestroy()
		{
			MessengerGlobal<bool,bool>.RemoveListener ("COMMON_MOVE_PROCESSED", MoveProcessed);
		}

		/// <summary>
		/// Only a change of player stops the AI. A message with timeIsUp set but playerChanged
		/// false leaves the turn loop running.
		/// </summary>
		void MoveProcessed(bool playerChanged, bool timeIsUp)
		{
			if (playerChanged)
			{
				Stop ();
			}
		}

		#region COROUTINES
		IEnumerator ProcessTurnCorountine ()
		{
			_stopped = false;
			InProgress = true;

			// Nothing in this class lowers ActualMovesCount. The loop ends only when the game
			// lowers that count or Stop is called, and passes that make no move simply repeat.
			while (_player.ActualMovesCount > 0 && !_stopped) {
				yield return StartChildCoroutine (ProcessMovementCoroutine ());
			}

			InProgress = false;
		}

		/// <summary>
		/// Answers a targeted action that is waiting for targets, after a random delay of 0.5 to 1
		/// second. It goes on only when Targets is null, or when Targets is empty while
		/// WaitingForTargets is false. It then touches the chosen unit, or cancels targeting when
		/// no target is found.
		/// </summary>
		IEnumerator ProcessTargetedActionCoroutine ()
		{
			TargetedAction action = _gameController.ActualAction as TargetedAction;

			yield return new WaitForSeconds (Random.Range (0.5f, 1f));

			if (action == null || (action.Targets != null && action.Targets.Count > 0) || (action.Targets != null && action.WaitingForTargets))
				yield break;

			Unit target = GetTargetedActionTarget (action);

			if (target != null) {
				SimulateTouch (target);
			} else {
				action.CancelTargeting ();
			}
		}

		IEnumerator ProcessMovementCoroutine ()
		{
			// A non-empty RunningCoroutine means the controller is busy. The pass then handles at
			// most a pending targeted action and returns without moving, and the turn loop starts
			// another pass.
			if (_gameController.RunningCoroutine != string.Empty || _actualCharacter != null) 
			{
				if (_gameController.ActualAction is TargetedAction && (_gameController.ActualAction as TargetedAction).WaitingForTargets) 
				{
					yield return StartChildCoroutine (ProcessTargetedActionCoroutine ());
				}

				yield break;
			}

			// Process Overview
			yield return StartChildCoroutine(ProcessOverviewCoroutine());

			// highlightedHexagons is filled through ref by GetMovementTargetedHexagon.
			// targetedHexagon stays null until one of the priority steps below sets it.
			List<Hexagon> highlightedHexagons = null;
			Hexagon targetedHexagon = null;

			Character bomberman = null;
			// First priority: a character that carries a bomb and can reach one of its own
			// player's detonators. On success, targetedHexagon is that detonator.
			bomberman = CharacterReadyForBombing(ref targetedHexagon);

			if (bomberman == null) {
				bomberman = CharacterCanTakeBomb (ref targetedHexagon);
				// Random.Range(0, 100) gives 0..99, so values 50..99 mean this happens half the
				// time. A character able to fetch a bomb may then give way to an attack on an
				// enemy bomb carrier. If that search finds nothing, targetedHexagon still points
				// at the bomb hexagon found just above.
				if (bomberman && Random.Range (0, 100) >= 50){
					LocalizeRandomEnemyWithBombFromOverview(ref _actualCharacter, ref targetedHexagon);

					if (_actualCharacter != null && targetedHexagon != null) {
						bomberman = null;
					}
				}
			}

			// A bomber or bomb fetcher becomes the acting character, and targetedHexagon already
			// holds its detonator or bomb hexagon.
			if (bomberman != null) {
				_actualCharacter = bomberman;
			}

			if (bomberman == null) {
				// This also runs after a successful roll above, because that roll cleared
				// bomberman, so the attacker and target can be picked again. When no overview
				// shows a reachable enemy bomb carrier, both refs stay unchanged.
				LocalizeRandomEnemyWithBombFromOverview (ref _actualCharacter, ref targetedHexagon);
			}

			// Next fallback: any reachable unshielded enemy.
			if (targetedHexagon == null) {
				LocalizeRandomEnemyFromOverview(ref _actualCharacter, ref targetedHexagon);

				if (targetedHexagon != null) {
					Character targetedCharacter = targetedHexagon.AttachedUnit<Character> ();
					// The target is discarded when its character is shielded or belongs to the
					// acting character's own player.
					if (targetedCharacter.HasShield || targetedCharacter.PlayerId == _actualCharacter.PlayerId) {
						targetedHexagon = null;
					}
				}
			}

			// Localize random powerup to grab
			if (targetedHexagon == null)
			{
				// Fallback to a powerup in reach. LocalizeRandomPowerupFromOverview skips shield
				// powerups for characters that already have a shield.
				LocalizeRandomPowerupFromOverview(ref _actualCharacter, ref targetedHexagon);
			}

			if (targetedHexagon == null)
			{
				// Fallback to a reachable portal. Its usefulness is judged by the last PORTAL
				// hexagon in HexagonScripts other than the target, so with more than two portals
				// only that last one counts.
				LocalizeRandomPortalFromOverview(ref _actualCharacter, ref targetedHexagon);

				if (targetedHexagon != null) {
					HexPortal destination = null;
					for (int i = 0; i < _gameController.Playground.HexagonScripts.Count; i++) {
						if (_gameController.Playground.HexagonScripts[i].Definition.HexagonType == Hexagon.HexagonType.PORTAL && _gameController.Playground.HexagonScripts[i] != targetedHexagon) {
							destination = _gameController.Playground.HexagonScripts [i] as HexPortal;
						}
					}

					if (!IsPortalUseful (destination)) {
						targetedHexagon = null;
					}
				}
			}

			if (_actualCharacter == null) {
				targetedHexagon = null;

				// Loops until it finds an unfrozen character of this player; AllCharacters(false)
				// already filters by player. With none unfrozen, the pass ends as a refused selection does.
				if (!AllCharacters (false).Exists (x => !x.IsFreezed)) {
					yield return new WaitForSeconds (0.6f);
					yield break;
				}
				do {
					_actualCharacter = GetRandomCharacter (AllCharacters (false));
				} while (_actualCharacter.IsFreezed || _actualCharacter.PlayerId != _player.Id);
				
			}

			// Random pause of 0.5 to 1 second before the selection touch.
			yield return new WaitForSeconds (Random.Range (0.5f, 1f));

			// Only a character that is not already selected gets touched.
			if (_actualCharacter != null && _actualCharacter.Selectable.IsSelected) {
			} else {
				SelectCharacter (_actualCharacter);
			}

			// ProcessOverviewCoroutine created an Overview for each character in
			// AllCharacters(false), so this lookup finds one for every own character.
			Overview overview = _overviews.Find(x => x.Character == _actualCharacter);
			// The move history is recorded before the move happens; it is used below to detect
			// back-and-forth oscillation. A pass that made no move does not record its tile again.
			if (overview.PreviousHexagons.Count == 0 || overview.PreviousHexagons [overview.PreviousHexagons.Count - 1] != _actualCharacter.ActualHexagon)
				overview.PreviousHexagons.Add (_actualCharacter.ActualHexagon);

			// The simulated touch did not select the character. The pass ends without a move, and
			// the turn loop tries again after the 0.6 second pause.
			if (!_actualCharacter.Selectable.IsSelected) {
				_actualCharacter.Selectable.Deselect ();
				_actualCharacter = null;

				GameController.Get ().Playground.DeselectAllHexagons ();

				yield return new WaitForSeconds (0.6f);
				yield break;
			}

			yield return new WaitForSeconds (0.5f);

			// Localize targeted hexagon if necessary
			if (targetedHexagon == null) {
				// Reached only when no priority step found a target. The character must still be
				// selected at this point, because the choice reads the current highlight.
				targetedHexagon = GetMovementTargetedHexagon (ref highlightedHexagons);
			}

			// This stops back-and-forth moves. Example: with history [H1, H2, H3] and the
			// character on H3, a target of H2 (Count-2) or H1 (Count-3) is replaced by another
			// pick that excludes it. That pick can be null when nothing else qualifies.
			if ((overview.PreviousHexagons.Count > 1 && overview.PreviousHexagons [overview.PreviousHexagons.Count - 2] == targetedHexagon) || 
				(overview.PreviousHexagons.Count > 2 && overview.PreviousHexagons [overview.PreviousHexagons.Count - 3] == targetedHexagon)) {
				List<Hexagon> exceptions = new List<Hexagon> ();
				exceptions.Add (targetedHexagon);
				targetedHexagon = GetMovementTargetedHexagon (ref highlightedHexagons, exceptions);
			}

			// A target taken from a priority step can still hold a shielded enemy, so it is
			// dropped by another pick. The new exception list holds only this hexagon, not the one
			// excluded above.
			if (targetedHexagon != null) {
				Character character = targetedHexagon.AttachedUnit<Character> ();
				if (character != null && character.PlayerId != _actualCharacter.PlayerId && character.HasShield) {
					List<Hexagon> exceptions = new List<Hexagon> ();
					exceptions.Add (targetedHexagon);
					targetedHexagon = GetMovementTargetedHexagon (ref highlightedHexagons, exceptions);
				}
			}

			// With nothing to touch, the selection and highlight are cleared and the pass ends
			// without a move.
			if (targetedHexagon == null) {
				GameController.Get ().Playground.DeselectAllHexagons ();
				_actualCharacter.Selectable.Deselect ();
				_actualCharacter = null;

				yield break;
			}

			// Touching a hexagon while the character is selected is what issues the move, so this
			// order of touches must stay.
			SimulateTouch (targetedHexagon);
			GameController.Get().Playground.DeselectAllHexagons ();

			if (_actualCharacter != null) {
				_actualCharacter.Selectable.Deselect ();
			}

			yield return new WaitForSeconds (0.5f);

			// Wait until movement ends
			while (_gameController.RunningCoroutine != string.Empty) {
				if (_gameController.ActualAction is TargetedAction && (_gameController.ActualAction as TargetedAction).WaitingForTargets) {
					yield return StartChildCoroutine (ProcessTargetedActionCoroutine ());
				}

				yield return null;
			}

			yield return new WaitForSeconds (1f);

			// Clearing the character lets the next pass choose freely instead of returning early
			// at the busy check.
			_actualCharacter = null;
		}

		/// <summary>
		/// Refreshes _overviews. Each own character is selected silently, and the hexagons
		/// highlighted for it are stored. The highlight and selection are then cleared, with one
		/// frame between characters.
		/// </summary>
		IEnumerator ProcessOverviewCoroutine()
		{
			// One AIPlayer serves every AI player: overviews of another player's (or a destroyed) character are dropped.
			_overviews.RemoveAll(x => x.Character == null || x.Character.PlayerId != _player.Id);
			List<Character> characters = AllCharacters(false);
			Character character = null;

			while (characters.Count > 0)
			{
				character = characters[0];
				// The selection sound is turned off only around the simulated touch, so the scan
				// makes no sound.
				character.SelectionSoundEnalbed = false;

				SelectCharacter(character);

				character.SelectionSoundEnalbed = true;

				// When the touch has not selected the character yet, the scan waits one frame. The
				// highlight is read afterwards whether or not selection succeeded.
				if (!character.Selectable.IsSelected)
					yield return null;

				Overview overview = _overviews.Find(x => x.Character == character);
				if (overview == null) {
					overview = new Overview(character);
					_overviews.Add(overview);
				}

				// The Overview keeps the list exactly as GetHighlightedHexagons returns it.
				overview.SetHighlightedHexagons(_gameController.Playground.GetHighlightedHexagons());

				GameController.Get().Playground.DeselectAllHexagons();

				if (character.Selectable.IsSelected) {
					character.Selectable.Deselect ();
				}

				// The front entry is removed only after it has been processed, so the loop goes
				// through the list in order.
				characters.RemoveAt(0);
				yield return null;
			}
		}
		#endregion

		#region HELPER FUNCTIONS
		/// <summary>
		/// The caller must have the acting character selected, because the candidates are read from
		/// the current highlight. The preferred hexagon depends on what the character carries. With
		/// a bomb, it is the highlighted hexagon nearest to the own detonator closest to the
		/// character. Without one, it is the highlighted hexagon nearest to the closest own bomb.
		/// Otherwise it is the farthest highlighted hexagon, and a choice that fails the filters is
		/// replaced by a random valid one.
		/// </summary>
		Hexagon GetMovementTargetedHexagon(ref List<Hexagon> highlightedHexagons, List<Hexagon> exceptions = null)
		{
			highlightedHexagons = _gameController.Playground.GetHighlightedHexagons ();

			// AvailableHexagonForMove serves only as a gate here. Its result is never used as the
			// target.
			if (highlightedHexagons.Count == 0 || AvailableHexagonForMove (_actualCharacter, highlightedHexagons) == null) {
				return null;
			}

			Hexagon bestHexagon = null;
			if (_actualCharacter.HasBomb) {
				List<Hexagon> friendlyCatapults = FriendlyCatapultHexagons ();
				if (friendlyCatapults.Count > 0) {
					Hexagon friendlyCatapult = NearestHexagonTo (friendlyCatapults, _actualCharacter.ActualHexagon);
					bestHexagon = NearestHexagonTo (highlightedHexagons, friendlyCatapult);
				}
			} else {
				List<Hexagon> friendlyBombs = FriendlyBombHexagons ();
				if (friendlyBombs.Count > 0) {
					Hexagon friendlyBomb = NearestHexagonTo (friendlyBombs, _actualCharacter.ActualHexagon);
					bestHexagon = NearestHexagonTo (highlightedHexagons, friendlyBomb);
				}
			}

			if (bestHexagon == null) {
				bestHexagon = GetFarestHexagon (highlightedHexagons);
			}

			// This checks that at least one highlighted hexagon passes every filter and is no
			// exception. That guarantee is what lets the re-roll loop below end.
			bool available = false;
			for (int i = 0; i < highlightedHexagons.Count; i++) {
				if (highlightedHexagons[i].Definition.HexagonType == Hexagon.HexagonType.NORMAL && !IsFriendAttached(highlightedHexagons[i]) && !IsHexagonWithEnemyBomb(highlightedHexagons[i], _actualCharacter.PlayerId) && !IsHexagonWithShieldedEnemy(highlightedHexagons[i], _actualCharacter.PlayerId)) {
					bool exceptionOccured = false;
					if (exceptions != null) {
						for (int j = 0; j < exceptions.Count; j++) {
							if (highlightedHexagons [i] == exceptions [j]) {
								exceptionOccured = true;
								break;
							}
						}
					}

					if (!exceptionOccured) {
						available = true;
					}
				}
			}

			if (available) {
				// Re-rolls among all highlighted cells until one passes the filters and is no exception.
				while (bestHexagon == null || bestHexagon.Definition.HexagonType != Hexagon.HexagonType.NORMAL || IsFriendAttached (bestHexagon) || IsHexagonWithEnemyBomb(bestHexagon, _actualCharacter.PlayerId) || IsHexagonWithShieldedEnemy(bestHexagon, _actualCharacter.PlayerId) || (exceptions != null && exceptions.Contains (bestHexagon))) {
					bestHexagon = highlightedHexagons [Random.Range (0, highlightedHexagons.Count)];
				}
			} else {
				bestHexagon = null;
			}

			Debug.Assert (bestHexagon != _actualCharacter.ActualHexagon, "AIPlayer.GetMovementTargetedHexagon(...) - targeted hexagon cannot be this same as actual!!!", false);

			return bestHexagon;
		}

		bool IsHexagonWithEnemyBomb(Hexagon hexagon, int playerId)
		{
			if (hexagon == null) {
				return false;
			}

			Bomb bomb = hexagon.AttachedUnit<Bomb> ();
			if (bomb != null && bomb.PlayerId != playerId) {
				return true;
			}

			return false;
		}

		bool IsHexagonWithShieldedEnemy(Hexagon hexagon, int playerId)
		{
			if (hexagon == null) {
				return false;
			}

			Character character = hexagon.AttachedUnit<Character> ();
			if (character != null && character.PlayerId != playerId && character.HasShield) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Distance is measured from the character's transform, not its hexagon. The maximum starts
		/// at 0 with a strict comparison, so an empty list gives null and ties keep the earlier
		/// hexagon.
		/// </summary>
		Hexagon GetFarestHexagon(List<Hexagon> hexagons)
		{
			float maxDistance = 0;
			Hexagon farestHexagon = null;
			for (int i = 0; i < hexagons.Count; i++) {
				float distance = Vector3.Distance (_actualCharacter.transform.position, hexagons [i].transform.position);
				if (distance > maxDistance) {
					farestHexagon = hexagons [i];
					maxDistance = distance;
				}
			}

			return farestHexagon;
		}

		/// <summary>
		/// Returns the first NORMAL hexagon, in list order, that is neither the character's own
		/// hexagon nor occupied by a friend. It checks no bombs or shields.
		/// </summary>
		Hexagon AvailableHexagonForMove(Character actualCharcter, List<Hexagon> hexagons)
		{
			for (int i = 0; i < hexagons.Count; i++) {
				if (actualCharcter.ActualHexagon != hexagons [i] && !IsFriendAttached(hexagons [i]) && hexagons [i].Definition.HexagonType == Hexagon.HexagonType.NORMAL) {
					return hexagons [i];
				}
			}

			return null;
		}

		/// <summary>
		/// Depends on _actualCharacter being set. The acting character standing on its own hexagon
		/// counts as a friend too.
		/// </summary>
		bool IsFriendAttached(Hexagon hexagon)
		{
			Character character = hexagon.AttachedUnit<Character>();
			return (character != null && character.PlayerId == _actualCharacter.PlayerId) ? true : false;
		}

		/// <summary>
		/// Expects a non-empty list. Random.Range(0, Count) returns an index from 0 to Count-1.
		/// </summary>
		Character GetRandomCharacter(List<Character> characters)
		{
			return characters [Random.Range (0, characters.Count)];
		}

		void SelectCharacter(Character character)
		{
			SimulateTouch (character);
		}

		/// <summary>
		/// Only docking, freezing and teleport actions get a target. Any other action type returns
		/// null, and the caller then cancels targeting.
		/// </summary>
		Unit GetTargetedActionTarget(TargetedAction action)
		{
			if (action is DockEnemy) {
				return BestEnemyForDocking ();
			}
			else if (action is FreezeEnemy) {
				return BestCharacterForFreeze ();
			}
			else if (action is Teleport) {
				return BestHexagonForTeleport ();
			}

			return null;
		}

		/// <summary>
		/// Candidates are enemies without a shield that are neither docked nor frozen. The first
		/// candidate carrying a bomb is returned at once; otherwise one is picked at random, or
		/// null when there are none.
		/// </summary>
		Character BestEnemyForDocking()
		{
			List<Character> enemyCharacters = AllCharacters (enemies: true);
			List<Character> otherCharacters = new List<Character> ();

			for (int i = 0; i < enemyCharacters.Count; i++) {
				if (!enemyCharacters [i].HasShield && !enemyCharacters[i].IsDocked && !enemyCharacters [i].IsFreezed) {

					if (enemyCharacters [i].HasBomb) {
						return enemyCharacters [i];
					}
					else {
						otherCharacters.Add (enemyCharacters[i]);
					}
				}
			}

			if (otherCharacters.Count == 0) {
				return null;
			} else {
				return GetRandomCharacter (otherCharacters);
			}
		}

		/// <summary>
		/// Uses the same filter and bomb-carrier preference as BestEnemyForDocking.
		/// </summary>
		Character BestCharacterForFreeze()
		{
			List<Character> enemyCharacters = AllCharacters (enemies: true);
			List<Character> otherCharacters = new List<Character> ();

			for (int i = 0; i < enemyCharacters.Count; i++) {
				if (!enemyCharacters [i].HasShield && !enemyCharacters [i].IsDocked && !enemyCharacters [i].IsFreezed) {

					if (enemyCharacters [i].HasBomb) {
						return enemyCharacters [i];
					} else {
						otherCharacters.Add (enemyCharacters [i]);
					}
				}
			}

			if (otherCharacters.Count == 0) {
				return null;
			} else {
				return GetRandomCharacter (otherCharacters);
			}
		}

		/// <summary>
		/// Picks among the hexagons the playground currently marks as targetable. With a bomb and
		/// no enemy bomb carrier, it aims next to an own detonator. With a bomb and an enemy
		/// carrier, it does so 80% of the time and otherwise aims next to the carrier. Without a
		/// bomb but with an enemy carrier, it aims next to the carrier 90% of the time. With
		/// neither, it aims next to own bombs 80% of the time and otherwise next to dock-enemy
		/// powerups.
		/// </summary>
		Hexagon BestHexagonForTeleport()
		{
			List<Hexagon> allHexagons = _gameController.Playground.GetTargetedHexagons ();
			Character enemyWithBomb = EnemyWithBomb ();

			// When the detonator branch is taken but finds no neighbouring hexagon, control skips
			// the other branches and falls through to the random choice at the end.
			if ((_actualCharacter.HasBomb && enemyWithBomb == null) ||
				(_actualCharacter.HasBomb && enemyWithBomb != null && Random.Range(0, 100) < 80)) {
				List<Hexagon> friendlyCatapults = FriendlyCatapultHexagons ();
				List<Hexagon> friendlyNeighboringHexagons = FindSelectedNeighbors (allHexagons, friendlyCatapults);

				if (friendlyNeighboringHexagons.Count > 0) {
					Hexagon bestHexagon = friendlyNeighboringHexagons [Random.Range (0, friendlyNeighboringHexagons.Count)];
					if (bestHexagon != null) {
						return bestHexagon;
					}
				}
			} 
			else if ((_actualCharacter.HasBomb && enemyWithBomb != null) || 
					(!_actualCharacter.HasBomb && enemyWithBomb != null && Random.Range(0, 100) < 90)) {
				List<Hexagon> enemyHexagons = new List<Hexagon> ();
				enemyHexagons.Add (enemyWithBomb.ActualHexagon);

				List<Hexagon> enemyNeighboringHexagons = FindSelectedNeighbors (allHexagons, enemyHexagons);
				if (enemyNeighboringHexagons.Count > 0) {
					return enemyNeighboringHexagons [Random.Range (0, enemyNeighboringHexagons.Count)];
				}
			}
			else if (!_actualCharacter.HasBomb && enemyWithBomb == null) 
			{
				// Values 0..79 pass, so this is an 80% chance.
				if (Random.Range (0, 100) < 80) {
					List<Hexagon> friendlyBombHexagons = FindSelectedNeighbors (allHexagons, FriendlyBombHexagons ());
					if (friendlyBombHexagons.Count > 0) {
						return friendlyBombHexagons [Random.Range (0, friendlyBombHexagons.Count)];
					}
				} else {
					List<Hexagon> dockPowerupNeighbors = FindSelectedNeighbors (allHexagons, PowerupHexagons<PowerupDockEnemy>());
					if (dockPowerupNeighbors.Count > 0) {
						return dockPowerupNeighbors [Random.Range (0, dockPowerupNeighbors.Count)];
					}

					dockPowerupNeighbors = FindSelectedNeighbors (allHexagons, PowerupHexagons<PowerupDockEnemy>());
					if (dockPowerupNeighbors.Count > 0) {
						return dockPowerupNeighbors [Random.Range (0, dockPowerupNeighbors.Count)];
					}
				}
			}

			// Final fallback: any targetable hexagon at random, or null when the playground marks
			// none.
			if (allHexagons.Count > 0) {
				return allHexagons [Random.Range (0, allHexagons.Count)];
			}

			return null;
		}

		/// <summary>
		/// Touches are simulated in screen space. The unit's world position is raised by 0.35 for a
		/// hexagon or 0.55 for a character, projected through the main camera, and broadcast as
		/// "SIMULATE_TOUCH". A null unit sends nothing.
		/// </summary>
		void SimulateTouch(Unit unit)
		{
			if (unit == null) {
				return;
			}

			Hexagon hexagon = unit as Hexagon;
			Character character = unit as Character;

			Vector3 worldPosition = unit.gameObject.transform.position;
			if (hexagon != null) {
				worldPosition = new Vector3 (unit.gameObject.transform.position.x, unit.gameObject.transform.position.y + 0.35f, unit.gameObject.transform.position.z);
			} else if (character != null) {
				worldPosition = new Vector3 (unit.gameObject.transform.position.x, unit.gameObject.transform.position.y + 0.55f, unit.gameObject.transform.position.z);
			}

			Vector2 screenPosition = _gameController.MainCamera.WorldToScreenPoint (worldPosition);
			HandledObjectsManager.SimulatedTouch touch = new HandledObjectsManager.SimulatedTouch (screenPosition);
			MessengerGlobal<HandledObjectsManager.SimulatedTouch>.Broadcast ("SIMULATE_TOUCH", touch);
		}

		/// <summary>
		/// With enemies false, keeps characters of this player; with true, keeps everyone else.
		/// Each pass removes one mismatch and rescans from the start until a full scan removes
		/// nothing. The removals act on the list CharactersList returned.
		/// </summary>
		List<Character> AllCharacters(bool enemies)
		{
			List<Character> characters = GameController.Get ().CharactersList ();

			while (true) {
				bool changeDetected = false;
				for (int i = 0; i < characters.Count; i++) {
					if ((!enemies && characters [i].PlayerId != _player.Id) || 
						(enemies && characters [i].PlayerId == _player.Id)) {
						
						characters.RemoveAt (i);
						changeDetected = true;
						break;
					}
				}

				if (changeDetected) {
					continue;
				}

				break;
			}
		
			return characters;
		}

		/// <summary>
		/// Compares transform distances and keeps the first minimum. An empty list returns null.
		/// </summary>
		Hexagon NearestHexagonTo(List<Hexagon> hexagons, Hexagon hexagon)
		{
			float minDistance = float.MaxValue;
			Hexagon nearestHexagon = null;
			for (int i = 0; i < hexagons.Count; i++) {
				float distance = Vector3.Distance (hexagons [i].transform.position, hexagon.transform.position);
				if (distance < minDistance) {
					nearestHexagon = hexagons [i];
					minDistance = distance;
				}
			}

			return nearestHexagon;
		}

		/// <summary>
		/// Returns the first overview character that carries a bomb, is not frozen, and has a
		/// DETONATOR of its own player among its highlighted hexagons. That detonator is written
		/// through the ref, which is left untouched when nothing is found.
		/// </summary>
		Character CharacterReadyForBombing(ref Hexagon hexDetonator)
		{
			Character character = null;
			Hexagon hexagon = null;
			for (int i = 0; i < _overviews.Count; i++) {
				character = _overviews [i].Character;

				if (!character.HasBomb || character.IsFreezed) {
					continue;
				}

				hexagon = _overviews [i].Hexagons.Find (hex => hex.Definition.HexagonType == Hexagon.HexagonType.DETONATOR && 
					hex.Definition.PlayerId == _overviews[i].Character.PlayerId);

				if (hexagon != null) {
					hexDetonator = hexagon;
					return character;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the first unfrozen overview character without a bomb that can reach a hexagon
		/// holding a bomb of its own player. The ref receives that hexagon only on success.
		/// </summary>
		Character CharacterCanTakeBomb(ref Hexagon hexagonWithBomb)
		{
			Character character = null;
			Hexagon hexagon = null;
			for (int i = 0; i < _overviews.Count; i++) {
				character = _overviews [i].Character;

				if (character.HasBomb || character.IsFreezed) {
					continue;
				}

				hexagon = HexagonWithAttachedUnit<Bomb> (_overviews [i].Hexagons, character.PlayerId);

				if (hexagon != null) {
					hexagonWithBomb = hexagon;
					return character;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the first enemy character carrying a bomb, or null.
		/// </summary>
		Character EnemyWithBomb()
		{
			List<Character> enemies = AllCharacters (true);
			return enemies.Find (x => x.HasBomb == true);
		}

		/// <summary>
		/// Keeps hexagons whose Definition.PlayerId matches this player, without checking their
		/// type, and returns one at random or null.
		/// </summary>
		Hexagon RandomFriendlyCatapultFromHexagons(List<Hexagon> hexagons)
		{
			List<Hexagon> friendlyCatapults = new List<Hexagon> ();
			for (int i = 0; i < hexagons.Count; i++) {
				if (hexagons [i].Definition.PlayerId == _player.Id) {
					friendlyCatapults.Add (hexagons [i]);
				}
			}

			if (friendlyCatapults.Count > 0) {
				return friendlyCatapults[Random.Range (0, friendlyCatapults.Count)];
			}

			return null;
		}

		/// <summary>
		/// Lists this player's DETONATOR hexagons across the whole playground, not just the
		/// highlighted ones.
		/// </summary>
		List<Hexagon> FriendlyCatapultHexagons()
		{
			List<Hexagon> friendlyCatapults = new List<Hexagon> ();
			List<Hexagon> hexagons = _gameController.Playground.HexagonScripts;

			for (int i = 0; i < hexagons.Count; i++) {
				if (hexagons [i].Definition.HexagonType == Hexagon.HexagonType.DETONATOR && hexagons[i].Definition.PlayerId == _player.Id) {
					friendlyCatapults.Add (hexagons[i]);
				}
			}

			return friendlyCatapults;
		}

		/// <summary>
		/// Lists the hexagons across the whole playground that hold a bomb owned by this player.
		/// </summary>
		List<Hexagon> FriendlyBombHexagons()
		{
			List<Hexagon> friendlyBombs = new List<Hexagon> ();
			List<Hexagon> hexagons = _gameController.Playground.HexagonScripts;

			for (int i = 0; i < hexagons.Count; i++) {
				Bomb bomb = hexagons [i].AttachedUnit<Bomb> ();
				if (bomb != null && bomb.PlayerId == _player.Id) {
					friendlyBombs.Add (hexagons[i]);
				}
			}

			return friendlyBombs;
		}

		/// <summary>
		/// Lists the hexagons across the whole playground with a T attached, whoever owns it.
		/// </summary>
		List<Hexagon> PowerupHexagons<T>() where T : Powerup
		{
			List<Hexagon> powerups = new List<Hexagon> ();
			List<Hexagon> hexagons = _gameController.Playground.HexagonScripts;

			for (int i = 0; i < hexagons.Count; i++) {
				T powerup = hexagons [i].AttachedUnit<T> ();
				if (powerup != null) {
					powerups.Add (hexagons[i]);
				}
			}

			return powerups;
		}

		/// <summary>
		/// Returns the neighbours of every target that are also among selectedHexagons. A hexagon
		/// next to two targets appears twice, which doubles its weight in a later random pick.
		/// </summary>
		List<Hexagon> FindSelectedNeighbors(List<Hexagon> selectedHexagons, List<Hexagon> targets)
		{
			List<Hexagon> nearestHexagons = new List<Hexagon> ();

			for (int i = 0; i < targets.Count; i++) {
				for (int j = 0; j < targets[i].NeighborsHexagons.Count; j++) {
					Hexagon hex = selectedHexagons.Find(x => x == targets [i].NeighborsHexagons [j]);
					if (hex != null) {
						nearestHexagons.Add (hex);
					}
				}
			}

			return nearestHexagons;
		}

		/// <summary>
		/// Returns null on a null character or an empty path. Otherwise it lists the other players'
		/// characters standing on the path.
		/// </summary>
		List<Character> FindEnemiesOnTheWay(Character actualCharacter, List<Hexagon> path)
		{
			if (actualCharacter == null || path.Count == 0) {
				return null;
			}

			List<Character> characters = new List<Character> ();

			for (int i = 0; i < path.Count; i++) {
				Character character = path [i].AttachedUnit<Character> ();
				if (character != null && character.PlayerId != actualCharacter.PlayerId) {
					characters.Add (character);
				}
			}


			return characters;
		}

		/// <summary>
		/// Keeps enemies of a different player that are neither docked nor shielded, and returns
		/// one at random or null.
		/// </summary>
		Character GerRandomAvailableEnemyForAttack(Character attacker, List<Character> enemies)
		{
			List<Character> aviableEnemies = new List<Character> ();

			for (int i = 0; i < enemies.Count; i++) {
				if (attacker.PlayerId != enemies[i].PlayerId && !enemies [i].IsDocked && !enemies [i].HasShield) {
					aviableEnemies.Add (enemies [i]);
				}
			}

			if (aviableEnemies.Count > 0) {
				return aviableEnemies [Random.Range (0, aviableEnemies.Count)];
			}

			return null;
		}

		/// <summary>
		/// The first hexagon holding a T of that player. A playerId of -1
		/// accepts any owner.
		/// </summary>
		Hexagon HexagonWithAttachedUnit<T>(List<Hexagon> hexagons, int playerId) where T:Unit
		{
			Hexagon hexagon = hexagons.Find (x => x.AttachedUnit<T> () != null && (playerId == -1 || x.AttachedUnit<T> ().PlayerId == playerId));
			if (hexagon != null && playerId == -1) {
				return hexagon;
			}

			if (hexagon != null) {
				if (playerId == hexagon.AttachedUnit<T> ().PlayerId) {
					return hexagon;
				}
			}

			return null;
		}

		/// <summary>
		/// Each overview with a reachable unshielded enemy bomb carrier contributes its character
		/// and a random such target, so the keys never repeat. One entry is then drawn: with 3
		/// entries, rndKey is 0..2. When no entry exists, the loop matches nothing and both refs
		/// keep their values.
		/// </summary>
		void LocalizeRandomEnemyWithBombFromOverview (ref Character attacker, ref Hexagon hexagonWithEnemy)
		{
			Dictionary<Character, Hexagon> enemies = new Dictionary<Character, Hexagon> ();

			for (int i = 0; i < _overviews.Count; i++) {
				List<Character> potentialTargets = _overviews [i].EnemiesWithBombOnTheWay (notShielded: true);
				if (potentialTargets.Count > 0) {
					enemies.Add (_overviews [i].Character, potentialTargets [Random.Range (0, potentialTargets.Count)].ActualHexagon);
				}
			}

			int rndKey = Random.Range (0, enemies.Count);
			int index = 0;
			foreach (KeyValuePair<Character,Hexagon> pair in enemies) {
				if (rndKey == index) {
					attacker = pair.Key;
					hexagonWithEnemy = pair.Value;
					return;
				}

				index++;
			}
		}

		/// <summary>
		/// Works like the bomb-carrier search, but accepts any unshielded enemy within reach.
		/// </summary>
		void LocalizeRandomEnemyFromOverview(ref Character attacker, ref Hexagon hexagonWithEnemy)
		{
			Dictionary<Character, Hexagon> enemies = new Dictionary<Character, Hexagon> ();

			for (int i = 0; i < _overviews.Count; i++) {
				List<Character> potentialTargets = _overviews [i].EnemiesOnTheWay (notShielded: true);
				if (potentialTargets.Count > 0) {
					enemies.Add (_overviews [i].Character, potentialTargets [Random.Range (0, potentialTargets.Count)].ActualHexagon);
				}
			}

			int rndKey = Random.Range (0, enemies.Count);
			int index = 0;
			foreach (KeyValuePair<Character,Hexagon> pair in enemies) {
				if (rndKey == index) {
					attacker = pair.Key;
					hexagonWithEnemy = pair.Value;
					return;
				}

				index++;
			}
		}

		/// <summary>
		/// Collects reachable powerups per overview and draws one character-powerup pair at random.
		/// Both refs stay unchanged when none are found.
		/// </summary>
		void LocalizeRandomPowerupFromOverview(ref Character attacker, ref Hexagon hexagonWithPowerup)
		{
			Dictionary<Character, Hexagon> powerups = new Dictionary<Character, Hexagon>();

			for (int i = 0; i < _overviews.Count; i++)
			{
				List<Powerup> potentialPowerups = _overviews[i].PowerupsOnTheWay();
				// While the character already has a shield, each round removes one SHIELD powerup
				// and rescans. The loop ends once a scan finds no shield powerup left.
				while (_overviews [i].Character.HasShield) {
					bool removed = false;
					for (int j = 0; j < potentialPowerups.Count; j++) {
						Powerup powerup = potentialPowerups [j];
						if (powerup.PowerupType == Powerup.Type.SHIELD) {
							potentialPowerups.Remove (powerup);
							removed = true;
							break;
						}
					}

					if (removed) {
						// Do not do anything
					} else {
						break;
					}
				}

				if (potentialPowerups.Count > 0)
				{
					powerups.Add(_overviews[i].Character, potentialPowerups[Random.Range(0, potentialPowerups.Count)].ActualHexagon);
				}
			}

			int rndKey = Random.Range(0, powerups.Count);
			int index = 0;
			foreach (KeyValuePair<Character, Hexagon> pair in powerups)
			{
				if (rndKey == index)
				{
					attacker = pair.Key;
					hexagonWithPowerup = pair.Value;
					return;
				}

				index++;
			}
		}

		/// <summary>
		/// Collects reachable portal hexagons per overview and draws one character-portal pair at
		/// random. Both refs stay unchanged when none are found.
		/// </summary>
		void LocalizeRandomPortalFromOverview(ref Character attacker, ref Hexagon portal)
		{
			Dictionary<Character, Hexagon> portals = new Dictionary<Character, Hexagon>();

			for (int i = 0; i < _overviews.Count; i++)
			{
				List<HexPortal> potentialPortals = _overviews[i].PortalsOnTheWay();
				if (potentialPortals.Count > 0)
				{
					portals.Add(_overviews[i].Character, potentialPortals[Random.Range(0, potentialPortals.Count)]);
				}
			}

			int rndKey = Random.Range(0, portals.Count);
			int index = 0;
			foreach (KeyValuePair<Character, Hexagon> pair in portals)
			{
				if (rndKey == index)
				{
					attacker = pair.Key;
					portal = pair.Value;
					return;
				}

				index++;
			}
		}

		/// <summary>
		/// Neighbours are checked in order. An enemy, any powerup or an own bomb makes the portal
		/// useful at once. Otherwise each neighbour gives a 49% chance (51..99 of 0..99) to return
		/// true. With six empty neighbours, false comes out about 0.51^6 ≈ 1.8% of the time.
		/// </summary>
		bool IsPortalUseful(HexPortal portal)
		{
			for (int i = 0; i < portal.NeighborsHexagons.Count; i++) {
				Character character = portal.NeighborsHexagons [i].AttachedUnit<Character> ();
				if (character != null && character.PlayerId != _actualCharacter.PlayerId) {
					return true;
				}

				Powerup powerup = portal.NeighborsHexagons [i].AttachedUnit<Powerup> ();
				if (powerup != null) {
					return true;
				}

				Bomb bomb = portal.NeighborsHexagons [i].AttachedUnit<Bomb> ();
				if (bomb != null && bomb.PlayerId == _actualCharacter.PlayerId) {
					return true;
				}

				if (Random.Range (0, 100) > 50) {
					return true;
				}
			}

			return false;
		}
		#endregion
		#endregion

		#region SUB CLASSES
		/// <summary>
		/// Per-character cache holding the highlight from the latest scan and the character's move
		/// history.
		/// </summary>
		class Overview
		{
			/// <summary>
			/// ProcessMovementCoroutine appends the character's tile to this list before each move,
			/// and this class never trims it. The history lasts as long as the overview, which is
			/// dropped once its character is destroyed or belongs to another player.
			/// </summary>
			public List<Hexagon> PreviousHexagons;

			public Overview(Character character)
			{
				Character = character;
				PreviousHexagons = new List<Hexagon> ();
			}

			public Character Character { get; private set; }
			/// <summary>
			/// Stays null until SetHighlightedHexagons is called. Every query below assumes it has
			/// been set.
			/// </summary>
			public List<Hexagon> Hexagons { get; private set; }

			public void SetHighlightedHexagons(List<Hexagon> hexagons)
			{
				Hexagons = hexagons;
			}

			/// <summary>
			/// Lists characters of another player standing on a highlighted hexagon and carrying a
			/// bomb. With notShielded, shielded ones are skipped.
			/// </summary>
			public List<Character> EnemiesWithBombOnTheWay(bool notShielded)
			{
				List<Character> enemies = new List<Character> ();

				for (int i = 0; i < Hexagons.Count; i++)
				{
					Character character = Hexagons [i].AttachedUnit<Character> ();
					if (character != null && character.PlayerId != Character.PlayerId && character.HasBomb) {
						if (notShielded && character.HasShield) {
							continue;
						}

						enemies.Add (character);
					}
				}

				return enemies;
			}

			/// <summary>
			/// Lists characters of another player standing on a highlighted hexagon, skipping
			/// shielded ones when notShielded is set.
			/// </summary>
			public List<Character> EnemiesOnTheWay(bool notShielded)
			{
				List<Character> enemies = new List<Character> ();

				for (int i = 0; i < Hexagons.Count; i++)
				{
					Character character = Hexagons [i].AttachedUnit<Character> ();
					if (character != null && character.PlayerId != Character.PlayerId) {
						if (notShielded && character.HasShield) {
							continue;
						}

						enemies.Add (character);
					}
				}

				return enemies;
			}

			/// <summary>
			/// Lists each powerup attached to a highlighted hexagon, whatever its type.
			/// </summary>
			public List<Powerup> PowerupsOnTheWay()
			{
				List<Powerup> powerups = new List<Powerup>();

				for (int i = 0; i < Hexagons.Count; i++)
				{
					Powerup powerup = Hexagons[i].AttachedUnit<Powerup>();
					if (powerup != null) {
						powerups.Add(powerup);
					}
				}

				return powerups;
			}

			/// <summary>
			/// Lists the highlighted hexagons that are portals, in highlight order.
			/// </summary>
			public List<HexPortal> PortalsOnTheWay()
			{
				List<HexPortal> portals = new List<HexPortal> ();

				for (int i = 0; i < Hexagons.Count; i++)
				{
					HexPortal portal = Hexagons [i] as HexPortal;
					if (portal != null)
					{
						portals.Add(portal);
					}
				}

				return portals;
			}
		}
		#endregion
	}
}
