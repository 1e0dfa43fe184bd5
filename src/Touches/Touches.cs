/*
 * Touch manager subclass whose four touch callbacks, began, moved, ended and canceled, all
 * override the base with empty bodies.
 */
using UnityEngine;
using valdetix.TouchManager;

namespace Touches
{
	public class Touches : valdetix.TouchManager.Manager
	{
		public override void OnTouchBegan(TTouch ttouch)
		{
		}
		
		public override void OnTouchMoved(TTouch ttouch)
		{
		}
		
		public override void OnTouchEnded(TTouch ttouch)
		{
		}
		
		public override void OnTouchCanceled(TTouch ttouch)
		{
		}
	}
}
