/*
 * Animates a run of dots after a text label, adding one dot every _duration seconds and wrapping
 * back to none after _dotsCount.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace UI.MainMenu
{
	public class ConnectingDots : valdetix.MonoBehaviourExtend 
	{
		[SerializeField]
		private	Text 		_text;

		private string 		_originText;

		private string 		_actualDots = string.Empty;

		private bool 		_coroutineRunning;

		[SerializeField]
		private float 		_duration = 0.2f;

		[SerializeField]
		private int 		_dotsCount = 3;

		public string Dots
		{
			get { return _actualDots;}
		}

		private void Start()
		{
			if( _text != null )
				_originText = _text.text;
		}

		/// <summary>
		/// A new step starts only when none is pending, so one dot is added per _duration.
		/// </summary>
		private void Update() 
		{
			if( base.enabled )
			if( !_coroutineRunning )
				StartForkCoroutine (ChangeDotsCoroutine());
		}

		private void OnEnable()
		{
		}

		private void OnDisable()
		{
			// Resetting the flag after stopping the coroutines lets Update start again on
			// re-enable; otherwise the flag would stay true and the dots would freeze.
			base.StopAllCoroutines();
			_coroutineRunning = false;
		}

		private IEnumerator ChangeDotsCoroutine()
		{
			_coroutineRunning = true;

			yield return new WaitForSeconds(_duration);

			IncreaseDotsCount();

			if( _text != null )
				_text.text = _originText + _actualDots;

			_coroutineRunning = false;
		}

		/// <summary>
		/// With _dotsCount 3 the cycle is "", ".", "..", "..." and then back to "".
		/// </summary>
		private void IncreaseDotsCount()
		{
			if( _actualDots.Length == _dotsCount )
				_actualDots = string.Empty;
			else
				_actualDots += ".";
		}
	}
}
