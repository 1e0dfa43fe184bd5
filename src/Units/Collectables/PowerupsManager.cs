/*
 * Generates powerups during a match from a serialized list of per-type settings, keyed by name.
 * Each type has a generation cooldown, which drops on processed moves or only on player changes
 * depending on its CooldownType, plus a count of how many were created this game. After each plain
 * move or player change, a random type whose cooldown is at most zero and whose live count is
 * under its board limit is created after 0.3 s. Creation waits further while any mechanism under
 * Playground/Mechanisms is running. Each live powerup's shuffle countdown is ticked on every
 * processed move.
 */
namespace Units.Collectables
{
    using Common;
    using static Common.PlayersController;
    using valdetix;
    using Playground;
    using Playground.Hexagons;
    using Playground.Mechanisms;
    using System.Collections;
    using System.Collections.Generic;
    using Units.Characters;
    using UnityEngine;

    public class PowerupsManager : MonoBehaviourExtend 
    {
        [SerializeField]
        private GameObject _container;

        #region Private members

        GameController _gameController = null;
        /// <summary>
        /// Live powerups, added and removed through the callbacks passed to
        /// GameController.CreatePowerup; PowerupsCount matches them by object name.
        /// </summary>
        List<Powerup> _powerups;
	    [SerializeField]
	    List<Powerup.Data> _powerupsData;
	    /// <summary>
	    /// Per-name generation cooldown. A type can be generated once its value is 0 or below, and
	    /// the value can go negative while it waits.
	    /// </summary>
	    Dictionary<string, int> _generateCooldowns;
	    /// <summary>
	    /// Per-name count of creations this game, checked against MaxCountPerGame.
	    /// </summary>
	    Dictionary<string, int> _generateCounts;
	    bool _messagesRegistered = false;
	
	    List<Mechanism> _mechanisms;

	    #endregion
	    /// <summary>
	    /// Used for powerups already in the scene. If the object's name matches no data entry, data
	    /// stays null and CreatePowerup does nothing.
	    /// </summary>
	    public void RegisterPowerup(GameObject powerupObject, HexNormal hexagon) {
		    Powerup.Data data = null;

		    // Find powerup's data
		    for (int i = 0; i < _powerupsData.Count; ++i)
		    {
			    if (powerupObject.name == _powerupsData[i].Name)
			    {
				    data = _powerupsData[i];
				    break;
			    }
		    }

		    CreatePowerup(data, powerupObject, hexagon);

	    }

		#region Mono stuff

		void Awake()
		{
			RegisterMessages();
			
			_powerups = new List<Powerup>();
			
			_generateCooldowns = new Dictionary<string, int>();
			_generateCounts = new Dictionary<string, int>();
			for (int i = 0; i < _powerupsData.Count; ++i)
			{
				// Unity's integer Random.Range excludes the max, so the defaults 3 and 5 give a
				// starting cooldown of 3 or 4.
				_generateCooldowns[_powerupsData[i].Name] = Random.Range(_powerupsData[i].GenerateCooldownMin, _powerupsData[i].GenerateCooldownMax);
				_generateCounts[_powerupsData[i].Name] = 0;
			}
										
			Mechanism[] mechs = GameObject.Find("Playground/Mechanisms").GetComponentsInChildren<Mechanism>();
			_mechanisms = new List<Mechanism>();
			
			for (int i = 0; i < mechs.Length; ++i)
			{
				_mechanisms.Add(mechs[i]);
			}
        }

		void OnDestroy()
		{
			RemoveMessages();
		}

		#endregion

		#region Messaging

		/// <summary>
		/// 	Registers actions for game controller.
		/// </summary>
		void RegisterMessages()
		{
			// The flag keeps listeners from being added twice.
			if (_messagesRegistered)
			{
				return;
			}
			_messagesRegistered = true;
			MessengerGlobal<Player, Player>.AddListener("COMMON_PLAYER_CHANGED_END", PlayerChangedEnd);
			MessengerGlobal<bool, bool>.AddListener("COMMON_MOVE_PROCESSED", MoveProcessed);
			MessengerGlobal<int>.AddListener("COMMON_GAME_CONTROLLER_STARTED", GameControllerStart);
		}

		/// Stops listening to the events
		void RemoveMessages()
		{
			if (!_messagesRegistered)
			{
				return;
			}
			_messagesRegistered = false;
			MessengerGlobal<Player, Player>.RemoveListener("COMMON_PLAYER_CHANGED_END", PlayerChangedEnd);
			MessengerGlobal<bool, bool>.RemoveListener("COMMON_MOVE_PROCESSED", MoveProcessed);
			MessengerGlobal<int>.RemoveListener("COMMON_GAME_CONTROLLER_STARTED", GameControllerStart);
		}

		#endregion

		#region Main logic

		void CreatePowerup(Powerup.Data data, GameObject powerupObject, HexNormal hexagon)
		{
			if (GameController.Get().State == (int)GameController.ControllerState.GAME_FINISHED)
				return;

			if (data == null)
				return;

			// Check if powerup has reached the maximum amount on this game
			int generatedCount = _generateCounts[data.Name];
			// -1 means unlimited. With MaxCountPerGame 2 and two already created, the call
			// returns.
			if (data.MaxCountPerGame != -1 && generatedCount >= data.MaxCountPerGame)
				return;

			// Postpone creation while some mechanism is running
			if (SomeMechanismInProgress())
			{
				// The coroutine waits until no mechanism is running and then runs every check
				// again, so the game-finished and per-game limits still apply.
				StartForkCoroutine(DelayedCreateBecauseMechanismsCoroutine(data, powerupObject, hexagon));
				return;
			}

            GameController.CreatePowerup(data.Name, _powerupsData, _container, powerupObject, hexagon, RegisterPowerup, UnregisterPowerup);

			// Reset cooldown of powerup
			int cooldownMin = _powerupsData.Find(delegate(Powerup.Data x) { return x.Name == data.Name; }).GenerateCooldownMin;
			int cooldownMax = _powerupsData.Find(delegate(Powerup.Data x) { return x.Name == data.Name; }).GenerateCooldownMax;
			// The cooldown restarts after every creation, in the same range as in Awake.
			_generateCooldowns[data.Name] = Random.Range(cooldownMin, cooldownMax);

			// Counts every creation, including scene-placed powerups that come in through
			// RegisterPowerup.
			_generateCounts[data.Name]++;
		}

		bool SomeMechanismInProgress()
		{
			for (int i = 0; i < _mechanisms.Count; ++i)
			{
				if (_mechanisms[i].InProgress)
				{
					return true;
				}
			}
			return false;
		}

		IEnumerator DelayedCreateCoroutine(float delay, Powerup.Data data, GameObject powerupObject, HexNormal hexagon)
		{
			if (delay > 0)
				yield return new WaitForSeconds(delay); 
			CreatePowerup(data, powerupObject, hexagon);
		}

		IEnumerator DelayedCreateBecauseMechanismsCoroutine(Powerup.Data data, GameObject powerupObject, HexNormal hexagon)
		{
			while (SomeMechanismInProgress())
				yield return null;
			CreatePowerup(data, powerupObject, hexagon);
		}

		void PlayerChangedEnd(Player previousPlayer, Player newPlayer)
		{
			// A player change ticks both per-move and per-player-change cooldowns.
			MoveProcessedForAllPowerups(true);

			if (Config.Instance.PowerupsGeneratorEnabled)
			{
				// chci to delat tim zpozdenim, aby singleton v GC stihnul nastavit spravneho hrace aktualni...
				StartForkCoroutine(DelayedCreateCoroutine(0.3f, GetDataOfAvailablePowerup(), null, null));
			}
		}

		void MoveProcessed(bool playerChanged, bool timeIsUp)
		{
			if (playerChanged)
			{
				// Moves that change the player are skipped here and ticked by PlayerChangedEnd
				// instead; timeIsUp is not used.
				return;
			}
			MoveProcessedForAllPowerups(playerChanged);

			if (Config.Instance.PowerupsGeneratorEnabled)
			{
				StartForkCoroutine(DelayedCreateCoroutine(0.3f, GetDataOfAvailablePowerup(), null, null));
			}
		}

		void GameControllerStart(int startSequence)
		{	
			// Only start sequence 2 triggers a creation, and it happens at once, without the 0.3 s
			// delay.
			if (startSequence == 2)
			{
				CreatePowerup(GetDataOfAvailablePowerup(), null, null);
			}
		}

		Powerup.Data GetDataOfAvailablePowerup()
		{
			Powerup.Data data = null;

			// Randomly choose powerup
			if (!IsSomePowerupAvailable())
			{
				return null;
			}
			while (data == null)
			{
				// Integer Random.Range excludes the max, so the index stays inside the list;
				// unavailable picks are dropped and drawn again.
				data = _powerupsData[Random.Range(0, _powerupsData.Count)];
				if (!IsPowerupAvailable(data.Name))
				{
					data = null;
					continue;
				}
			}
			return data;
		}

		void MoveProcessedForAllPowerups(bool playerChanged)
		{
			// Decrease the cooldowns
			List<string> generateCooldownsKeys = new List<string>(_generateCooldowns.Keys);
			List<int> generateCooldownsValues = new List<int>(_generateCooldowns.Values);
			for (int i = 0; i < generateCooldownsKeys.Count; ++i)
			{
				Powerup.Data data = GetPowerupData(generateCooldownsKeys[i]);
				// A DECREASE_PER_PLAYER_CHANGE type with cooldown 2 stays at 2 after a plain move
				// and drops to 1 after a player change.
				if (data.Cooldown == Powerup.Data.CooldownType.DECREASE_PER_PLAYER_CHANGE && !playerChanged)
				{
					// Cooldown of this type decreases only on player change
					continue;
				}

				_generateCooldowns[generateCooldownsKeys[i]] = generateCooldownsValues[i] - 1;
			}

			// Shuffle all powerups
			for (int i = 0; i < _powerups.Count; ++i)
			{
				// Ticks each live powerup's shuffle countdown.
				_powerups[i].MoveProcessed(playerChanged);
			}
		}

		Powerup.Data GetPowerupData(string name)
		{
			for (int i = 0; i < _powerupsData.Count; i++)
			{
				if (_powerupsData[i].Name == name)
				{
					return _powerupsData[i];
				}
			}

			// Returns null when no entry has this name.
			return null;
		}

		void RegisterPowerup(Powerup powerup)
		{
			_powerups.Add(powerup);
		}

		void UnregisterPowerup(Powerup powerup)
		{
			int cooldownMin = _powerupsData.Find(delegate(Powerup.Data x) { return x.Name == powerup.name; }).GenerateCooldownMin;
			int cooldownMax = _powerupsData.Find(delegate(Powerup.Data x) { return x.Name == powerup.name; }).GenerateCooldownMax;
			// Removing a powerup restarts its type's cooldown, so another one of that type has to
			// wait again.
			_generateCooldowns[powerup.name] = Random.Range(cooldownMin, cooldownMax);

			_powerups.Remove(powerup);
		}

		bool IsSomePowerupAvailable()
		{
			for (int i = 0; i < _powerupsData.Count; ++i)
			{
				if (IsPowerupAvailable(_powerupsData[i].Name))
					return true;
			}
			return false;
		}

		bool IsPowerupAvailable(string name)
		{
			// Check if powerup is on cooldown
			int actualCooldown = _generateCooldowns[name];
			// A type is available only when its live count is below MaxCountOnPlayground and its
			// cooldown is 0 or less. With a limit of 3, two on the board and cooldown -1, it is
			// available.
			if (PowerupsCount(name) < _powerupsData.Find(delegate(Powerup.Data x) { return x.Name == name; }).MaxCountOnPlayground && actualCooldown <= 0)
			{
				return true;
			}

			return false;
		}

		int PowerupsCount(string name)
		{
			int count = 0;
			for (int i = 0; i < _powerups.Count; ++i)
			{
				// Compares GameObject names, so an instance counts only if its object name equals
				// the data entry's Name.
				if (_powerups[i].name == name)
				{
					count++;
				}
			}

			return count;
		}

		#endregion
	}
}
