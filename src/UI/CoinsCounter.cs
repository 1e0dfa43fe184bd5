/*
 * Shows a coin balance that counts toward a target set by SetValue. Update starts a counting
 * coroutine on every frame that the shown and target values differ. InProgress makes the repeat
 * starts exit at once.
 */
using UnityEngine;
using System.Collections;

using valdetix;

namespace UI
{
	public class CoinsCounter : MonoBehaviourExtend
	{
		public bool InProgress { get; private set; }

		[SerializeField] UnityEngine.UI.Text _text;

		[SerializeField] float _countingStep = 0.1f;
		[SerializeField] float _countingStepIncrement = 2.0f;

		float _actualValue = 0;
		float _expectedValue = 0;

		public void SetValue(int value, bool skipAnimation)
		{
			_expectedValue = value;

			if (skipAnimation)
			{
				_actualValue = _expectedValue;
				_text.text = string.Empty + (int)_actualValue;
			}
		}

		void Start () 
		{
			InProgress = false;
		}

		void Update () 
		{
			if (_expectedValue != _actualValue)
			{
				StartForkCoroutine (CountingCoroutine ());
			}
		}

		/// <summary>
		/// Every 0.1 seconds the value moves by a step that is then multiplied by
		/// _countingStepIncrement. With the defaults, 0 to 10 goes 0.1, 0.3, 0.7, 1.5, 3.1, 6.3,
		/// then clamps to 10. The grown step carries over into the downward loop.
		/// </summary>
		IEnumerator CountingCoroutine () 
		{
			if (InProgress == true)
				yield break;

			InProgress = true;

			float step = _countingStep;

			while (_expectedValue > _actualValue)
			{
				yield return new WaitForSeconds (0.1f);

				_actualValue += step;
				step *= _countingStepIncrement;

				if (_actualValue > _expectedValue)
					_actualValue = _expectedValue;

				_text.text = string.Empty + (int)_actualValue;
			}

			while (_expectedValue < _actualValue)
			{
				yield return new WaitForSeconds (0.1f);

				_actualValue -= step;
				step *= _countingStepIncrement;

				if (_actualValue < _expectedValue)
					_actualValue = _expectedValue;

				_text.text = string.Empty + (int)_actualValue;
			}

			InProgress = false;
		}
	}
}
