/*
 * Has the given character collect the given collectable and passes on whether it comes from the
 * dock. The character does this work when the action runs.
 */
namespace Actions
{
using valdetix;
using Units.Characters;
using Units.Collectables;

public class TakeCollectable : GameCtrl.GCAction
{
	private Character _character;

	private Collectable _collectable;

	private bool _fromDock;

	public TakeCollectable(Character character, Collectable collectable, bool fromDock)
	{
		this._fromDock = fromDock;
		this._character = character;
		this._collectable = collectable;
	}

	public override GameCtrl.GCResult DoActionBeforeCoroutine(GameCtrl controller)
	{
		this._character.Collect(this._collectable, this._fromDock);
		return null;
	}
}
}
