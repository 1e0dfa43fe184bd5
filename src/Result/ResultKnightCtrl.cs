/*
 * Fires an Animator trigger named from the serialized animation type plus a variant index; for
 * example, _2ND with index 3 fires "_2ND_3".
 */
using UnityEngine;
using valdetix.Sys;

using Common;

namespace Result
{
	public class ResultKnightCtrl : valdetix.MonoBehaviourExtend
	{
		public enum AnimationType
		{
			_1ST,
			_2ND,
			_3RD,
			_4TH
		}

		[SerializeField] private AnimationType _animationType;

		private Animator _animator;


		private void Awake()
		{
			_animator = base.GetComponent<Animator>();
		}


		public void ProcessAnimation(int variantIndex)
		{
			_animator.SetTrigger(string.Empty + _animationType + "_" + variantIndex);
		}
	}
}
