/*
 * Declares a component type with no members beyond what MonoBehaviourExtend provides.
 */
namespace UI.MainMenu {

	using UnityEngine;
	using valdetix;

	public class LevelButton : MonoBehaviourExtend {
	}
}
