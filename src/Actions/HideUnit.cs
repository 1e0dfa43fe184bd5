/*
 * Action that hides a unit without disabling it, by raising its position 10000 units along y while
 * keeping x and z.
 */
using Units;
using UnityEngine;
using valdetix;

namespace Actions{
	public class HideUnit : GameCtrl.GCAction{

    	Unit _unit;        
        public HideUnit(Unit unit)
        {
			_unit = unit;
            
		}

		override public GameCtrl.GCResult DoActionBeforeCoroutine(GameCtrl controller){			
            _unit.transform.position = new Vector3(_unit.transform.position.x,_unit.transform.position.y + 10000.0f, _unit.transform.position.z);
            return null;
        }
	}
}
