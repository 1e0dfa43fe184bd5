/*
 * Base component for a player's ability, holding an energy pool capped at 100 that must reach the
 * ability's cost before the ability counts as ready. Callers spend energy with RemoveEnergy,
 * refill it partly or fully with the two Recharge overloads, and run the effect through
 * ProcessCoroutine with an AbilityData that carries the owner and the name. The base coroutine
 * only waits one frame, so subclasses override it to do the actual work.
 */
using System.Collections;
using UnityEngine;

namespace Abilities
{
    public abstract class Ability : valdetix.MonoBehaviourExtend
    {
        public int OwnerPlayerId
        {
            get { return _ownerPlayerId; }
        }
        private const float ENERGY_MAX = 100.0f;
        [SerializeField] private int _ownerPlayerId = -1;
        [SerializeField] private float _energyCost  = ENERGY_MAX;
        [SerializeField] private float _rechargeValue = ENERGY_MAX;
        private float _energyPercentage = ENERGY_MAX;
        public float Energy {
            get{ 
                return _energyPercentage;
            }
            private set {
                _energyPercentage = value;
            }
        }
        public float EnergyCost {
            get { return _energyCost; }
        }
        public float RechargeValue {
            get { return _rechargeValue; }
        }
        public string Name { get; protected set; }
        /// <summary>
        /// Ready means energy is at least the cost, so with the default cost of 100 only a full
        /// pool is ready.
        /// </summary>
        public bool IsReady { get{ return Energy >= _energyCost; } }

        protected abstract void Start();

        public virtual IEnumerator ProcessCoroutine(AbilityData data)
        {
            yield return null;
        }

        public void RemoveEnergy()
        {
            // The result is clamped at zero, so a cost above the current energy leaves 0 instead
            // of a negative value.
            Energy -= _energyCost;
            if (Energy < 0 ){
                Energy = 0;
            }
        }

        public void Recharge(float rechargeValue)
        {
            // The sum is clamped at 100, so recharging 30 from 90 gives 100 and not 120.
            Energy += rechargeValue;
            if (Energy > ENERGY_MAX){
                Energy = ENERGY_MAX;
            }
        }
        public void Recharge()
        {
            Energy = ENERGY_MAX;
        }

        public class AbilityData{
            public int OwnerPlayerId;
            public string Name;
            public AbilityData(string name, int ownerPlayerId){
                OwnerPlayerId = ownerPlayerId;
                Name = name;
            }
        }
    }
}
