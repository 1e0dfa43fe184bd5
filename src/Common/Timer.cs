using UnityEngine;
using valdetix;

namespace Common {
	/// <summary>
	/// The round clock: ActualTime counts up the seconds spent RUNNING since the last reset; the
	/// round's remaining time is Config.RoundTime - ActualTime.
	/// </summary>
	public class Timer : MonoBehaviourExtend {
		public enum State {
			STOPPED, RUNNING, PAUSED
		}

		private State _state = State.STOPPED;
		private float _countedTime;
		private float _runningSince;

		public State TimerState { get { return _state; } }

		public float ActualTime {
			get {
				if(_state == State.RUNNING) return _countedTime + (Time.timeSinceLevelLoad - _runningSince);
				return _countedTime;
			}
		}

		/// <summary>
		/// Starts, or resumes after a pause or stop, from the time counted so far.
		/// </summary>
		public void StartCounting() {
			if(_state == State.RUNNING) return;

			_runningSince = Time.timeSinceLevelLoad;
			_state = State.RUNNING;
		}

		/// <summary>
		/// Keeps the time counted so far and stops adding to it.
		/// </summary>
		public void PauseCounting() {
			if(_state != State.RUNNING) return;

			_countedTime = ActualTime;
			_state = State.PAUSED;
		}

		/// <summary>
		/// Like PauseCounting, but the state leaves RUNNING for STOPPED even when paused.
		/// </summary>
		public void StopCounting() {
			_countedTime = ActualTime;
			_state = State.STOPPED;
		}

		/// <summary>
		/// Back to zero; the state is kept, so a running timer counts on from zero.
		/// </summary>
		public void ResetCounting() {
			_countedTime = 0f;
			_runningSince = Time.timeSinceLevelLoad;
		}
	}
}
