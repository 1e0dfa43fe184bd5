/*
 * Action that sends a character to its dock through Character.MoveToDock, passing the immediate
 * flag and the docking reason. It does not wait for the move, so it finishes as soon as that call
 * returns.
 */
using Common;
using Units.Characters;
using valdetix;

namespace Actions
{
	public class MoveCharacterToDock : GameCtrl.GCAction
	{
		private Character _character;
        private bool _immediately;
        private Character.DockingReason _reason;

        public MoveCharacterToDock(Character character, bool immediately, Character.DockingReason reason)
		{
			_character = character;
            _immediately = immediately;
            _reason = reason;
		}

		override public GameCtrl.GCResult DoActionBeforeCoroutine(GameCtrl controller)
		{						
            _character.MoveToDock(_immediately, _reason);
            return null;
        }
	}
}
