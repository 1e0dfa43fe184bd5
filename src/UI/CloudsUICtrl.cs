/*
 * Fires the clouds' show or hide animator trigger after an optional delay, each with a fading
 * clouds sound. It reports animation start and end to callbacks that callers set. InProgress is
 * set by Show and Hide and cleared only in OnAnimationEnd, which also fades out and releases the
 * sound.
 */
using UnityEngine;
using System.Collections;
using valdetix;


namespace UI
{
	public class CloudsUICtrl : MonoBehaviourExtend
	{
		[SerializeField] Animator _animator;

		/// <summary>
		/// Stored as System.Delegate and cast back to Callback&lt;string&gt; when fired; an unset
		/// callback is skipped.
		/// </summary>
		System.Delegate _onAnimationStartDelegate;
		System.Delegate _onAnimationEndDelegate;

		GOE.Sfx.AudioEffect _audioEffect;

		public bool InProgress { get; private set; }

		public void SetOnAnimationStartDelegate(Callback<string> callback)
		{
			_onAnimationStartDelegate = callback;
		}

		public void SetOnAnimationEndDelegate(Callback<string> callback)
		{
			_onAnimationEndDelegate = callback;
		}

		/// <summary>
		/// A delay of 0 or less fires the trigger without waiting.
		/// </summary>
		public void Show(float delay)
		{
			InProgress = true;
			StartForkCoroutine (ShowCoroutine (delay));

			StartSfxEffect();
		}

		public void Hide(float delay)
		{
			InProgress = true;
			StartForkCoroutine(HideCoroutine(delay));
	
			StartSfxEffect();
		}

		/// <summary>
		/// Assumes the pushed action fills Result with a StartGOEffectResult synchronously. A
		/// second Show or Hide before the end event fades the earlier sound out before replacing
		/// _audioEffect.
		/// </summary>
		void StartSfxEffect()
		{
			if (_audioEffect != null)
				_audioEffect.FadeOut(5);

			Actions.StartSfx startSfxAction = new Actions.StartSfx("Clouds");
			GameCtrl.Push(startSfxAction);
			Actions.StartGOEffectResult startGOEffectResult = startSfxAction.Result as Actions.StartGOEffectResult;
			_audioEffect = startGOEffectResult.EffectObject.GetComponent<GOE.Sfx.AudioEffect>();
			_audioEffect.FadeIn(5);
		}

		IEnumerator ShowCoroutine(float delay)
		{
			if (delay > 0)
				yield return new WaitForSeconds(delay);

			_animator.SetTrigger("show");
		}
		
		IEnumerator HideCoroutine(float delay)
		{
			if (delay > 0)
				yield return new WaitForSeconds(delay);

			_animator.SetTrigger("hide");
		}

		void OnAnimationStart(string name)
		{
			Callback<string> onAnimationStartCallback = _onAnimationStartDelegate as Callback<string>;
			if (onAnimationStartCallback != null)
				onAnimationStartCallback(name);
		}

		/// <summary>
		/// Fades the current sound and then drops it, so the next StartSfxEffect does not fade it a
		/// second time.
		/// </summary>
		void OnAnimationEnd(string name)
		{
			InProgress = false;

			if(_audioEffect != null)
				_audioEffect.FadeOut(5);

			_audioEffect = null;

			Callback<string> onAnimationEndCallback = _onAnimationEndDelegate as Callback<string>;
			if (onAnimationEndCallback != null)
				onAnimationEndCallback(name);
		}
	}
}
