/*
 * Base for actions that need chosen targets. It keeps the owning character and the player id
 * captured at construction, a candidate list that subclasses fill, and the Targets list set from
 * outside once a choice is made. Subclass coroutines poll Targets until it is non-empty and stop
 * early when NoTargetsAvailable becomes true, either through their own checks or through
 * CancelTargeting.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using valdetix; using static valdetix.GameCtrl;
using Common;
using Units;
using Units.Characters;

namespace Actions
{
	namespace Targeted
	{
		public class TargetedAction : GCAction
		{
			private Character _ownerCharacter;
			private List <Unit> _targets;
			private bool _noTargetsAvailable;
			private int _ownerPlayerId = -1;
			
			public bool WaitingForTargets {get; protected set;}
			public TargetedAction(Character owner) 
			{ 
				WaitingForTargets     = false;
				AvailableTargets      = new List <Unit>();
				
				this._ownerPlayerId   = owner.PlayerId;
				this._ownerCharacter  = owner;
			}
			
			public List <Unit> Targets {
				get { return _targets; }
				set { _targets = value; }
			}

			protected int OwnerPlayerId  
			{ 
				get { return _ownerPlayerId; }
			}

			protected bool NoTargetsAvailable 
			{ 
				get  { return _noTargetsAvailable; }
				set 
				{ 
					_noTargetsAvailable = value; 
				}
			}

			protected Character Owner {
				get  { return _ownerCharacter; }
			}

			public List <Unit> AvailableTargets  {get; protected set;}

			public void CancelTargeting() 
			{
				_noTargetsAvailable = true;
			}

			#region Helper method
				
				protected IEnumerator TargetingTestCoroutine()
				{
					if (NoTargetsAvailable)
					    yield break;

				// Polls once per frame; a null Targets and an empty one both count as not yet
				// chosen.
				while (Targets == null || (Targets != null && Targets.Count == 0))
				{
					if (NoTargetsAvailable)
					    yield break;
						
					yield return null;
				}

				}

			#endregion
		
		}
	}


}
