/*
 * Game-controller action that places a power-up on the board. The constructor looks up the data
 * record whose name matches the given power-up name. DoActionBeforeCoroutine then picks the target
 * hexagon and uses the supplied object or loads a prefab named after that record. It parents the
 * object under the container, pushes a Powerup_Respawn sound action, applies the data and
 * callbacks, and starts the power-up's move to the hexagon. The register and unregister callbacks
 * take effect only if they are set before the action runs.
 */
using System.Collections.Generic;

using UnityEngine;

using valdetix;

using Playground.Hexagons;

using Units.Collectables;

namespace Actions
{
	///<summary>
	///Creates new Power-up - contains hexagon as param where new PowerUP will be create- destination
	///</summary>
	public class CreatePowerup : GameCtrl.GCAction
	{
        private List<Powerup.Data> _allPowerupsData;
        private Powerup.Data _powerupData;
		private GameObject _powerupsContainer;
        private GameObject _powerupObject;
        private HexNormal _hexagon;

        private Callback<Powerup> _registerPowerupCallback;
        private Callback<Powerup> _unregisterPowerupCallback;

		public CreatePowerup(
            string powerupName, 
            List<Powerup.Data> powerupsData, 
            GameObject powerupsContainer, 
            GameObject powerupObject, 
            HexNormal hexagon
        )
		{
            _allPowerupsData = powerupsData;
            _powerupsContainer = powerupsContainer;
            _powerupObject = powerupObject;
            _hexagon = hexagon;

			_powerupData = _allPowerupsData.Find( x => x.Name == powerupName );
        }

        public void SetRegisterPowerupDelegate(Callback<Powerup> registerPowerup)
        {
            _registerPowerupCallback = registerPowerup;
        }

        public void SetUnregisterPowerupDelegate(Callback<Powerup> unregisterPowerup)
        {
            _unregisterPowerupCallback = unregisterPowerup;
        }

		override public GameCtrl.GCResult DoActionBeforeCoroutine(GameCtrl controller)
		{
			Common.GameController gameController = controller as Common.GameController;	
			if (gameController == null){
                gameController = Common.GameController.Get();
            }

            Hexagon hexagon = null;
            // If no hexagon was given, a free normal hexagon is requested from the playground. If
            // none comes back, the action returns before any object is created or moved.
            if (_hexagon != null){
                hexagon = _hexagon;
            }
            else{
                hexagon = Common.GameController.Get().Playground.GetNormalFreeHexagon(false, true);
            }
            
            if (hexagon == null) {
                return null;
            }

            GameObject newPowerUP;
            if (_powerupObject != null) {
                newPowerUP = _powerupObject;
            } else {
                // Without a ready object, the prefab is loaded from Resources at Prefabs/Powerups/
                // followed by the record's name. For example, a record named Bomb loads
                // Prefabs/Powerups/Bomb.
                newPowerUP = (GameObject)GameObject.Instantiate( Resources.Load( "Prefabs/Powerups/" + _powerupData.Name ) );
            }
            
            newPowerUP.transform.parent = _powerupsContainer.transform;

			Powerup powerupItem = newPowerUP.GetComponent<Powerup>();
			MonoBehaviourExtend.RemoveCloneFromName(powerupItem.gameObject);
            GameCtrl.Push(new StartSfx("Powerup_Respawn"));
			powerupItem.SetPowerupData(_powerupData);
            // The unregister callback is handed to the power-up for its destruction, while the
            // register callback is invoked right now with the new power-up.
            powerupItem.SetOnDestroyDelegate(_unregisterPowerupCallback);
            if (_registerPowerupCallback != null) {
                _registerPowerupCallback?.Invoke(powerupItem);
            }
            // The move starts only after data and callbacks are set, so the power-up is fully
            // configured when it arrives.
            powerupItem.MoveToHexagon(hexagon, true);
			return null;
		}
	}
}
