/*
 * Forwards previous and next presses to the how-to controller and moves the page dots only when
 * the segment actually changed, keeping both in step.
 */
using UnityEngine;

using Tutorial;

namespace UI
{
	using UI;

	public class HowToPlayUICtrl : valdetix.MonoBehaviourExtend 
	{
		[SerializeField]
		[HideInInspector]
		private HowToCtrl 		_howToCtrl;

		[SerializeField]
		private PagesDotsCtrl	_pagesDotsCtrl;	

		public void MoveToPreviousSegment()
		{
			if( _howToCtrl.PreviousSegment() )
				_pagesDotsCtrl.PreviousPage();
		}

		public void MoveToNextSegment()
		{
			if( _howToCtrl.NextSegment() )
				_pagesDotsCtrl.NextPage();
		}
	}
}
