/*
 * Immediate action that returns, and also stores as its Result, the controller it runs under, cast
 * to GameController. The cast gives null when the running controller is of another type.
 */
using Common;
using valdetix;

namespace Actions{
	public class GetGameController : GameCtrl.GCAction{

		public GetGameController(){
			ExecuteImmediately = true;
		}

		override public GameCtrl.GCResult DoActionBeforeCoroutine(GameCtrl controller){			
            var result = new GetGameControllerResult();
            result.Controller = controller as GameController;
            this.Result = result;
            return result;
		}
	}

    public class GetGameControllerResult : GameCtrl.GCResult{
        public GameController Controller;
    }
}
