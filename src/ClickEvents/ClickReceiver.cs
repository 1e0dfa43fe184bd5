/*
 * Routes both a click message and a mouse press on the object to the subclass's processAction.
 */
using UnityEngine;
using valdetix;

namespace ClickEvents
{
	public abstract class ClickReceiver : MonoBehaviourExtend 
	{
		public abstract void processAction();

		private void OnClick ()
		{
			processAction();
		}
	
		private void OnMouseDown()
		{
			processAction();
		}
	}
}
