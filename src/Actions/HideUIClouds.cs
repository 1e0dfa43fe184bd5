/*
 * Action that asks the controller running it, cast to GameController, to hide the UI clouds after
 * the given delay.
 */
using Common;
using valdetix;

namespace Actions{
	public class HideUIClouds : GameCtrl.GCAction{

        float _delay;
        public HideUIClouds(float delay){
            _delay = delay;
		}

		override public GameCtrl.GCResult DoActionBeforeCoroutine(GameCtrl controller){			
			var gameController = controller as GameController;
            gameController.HideUIClouds(_delay);
            return null;
		}
	}
}
