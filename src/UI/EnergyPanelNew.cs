/*
 * Drives an in-game bar that shrinks by a fixed step on each processed move, refills for the new
 * player and shows a countdown near the end of a turn, all in reaction to global messages
 * registered in Start and removed in OnDestroy. Handlers only set targets (_expectedProgress and
 * the expected colours), and Update moves the bar's X scale and colours towards them a little each
 * frame. FirstStart has to arrive before anything animates, because it records the full-width
 * scale and activates the fill that Update checks. Show slides the whole panel in from the
 * off-screen position Start puts it at, and the pause messages deactivate and reactivate the
 * object.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

using Common;
using Player = Common.PlayersController.Player;

namespace UI
{
	public class EnergyPanelNew : valdetix.MonoBehaviourExtend 
	{
		[SerializeField]
		private Image 							_energyFill;

		[SerializeField]
		private Image 							_timeFill;

		[SerializeField]
		private ColorsDefinition 				_colorScheme;

		[SerializeField]
		private ParticleSystem 					_scrollEdgeParticlesIncrement;

		[SerializeField]
		private ParticleSystem 					_scrollEdgeParticlesDecrement;

		[SerializeField]
		private Text 							_timeText;

		[SerializeField]
		private List<ParticleSystem> 			_timeTickParticles;

		[SerializeField]
		private List<Image> 					_imagesForColorize;

		/// <summary>
		/// Multiplied by Time.deltaTime to give the per-frame lerp factor for both scale and
		/// colour; at 0.1 and 60 fps each frame closes about 0.17% of the remaining gap.
		/// </summary>
		[SerializeField]
		private float 							_energyLerpSpeed	 		= 0.1f;

		private Color 							_expectedFillColor;

		private Color 							_expectedTimeColor;	

		/// <summary>
		/// Target X scale of the energy fill, kept between 0 and _originLocalScaleX; UpdateProgress
		/// lerps the real scale towards it.
		/// </summary>
		private float							_expectedProgress			= 1f;

		/// <summary>
		/// Full-width X scale read from the layout in FirstStart; the step and the particle stop
		/// threshold are fractions of it.
		/// </summary>
		private float							_originLocalScaleX;

		/// <summary>
		/// Amount removed per move, 34% of full width: with a full scale of 1 the target goes 1,
		/// 0.66, 0.32, then -0.02, which MoveProcessed clamps to 0 on the third move.
		/// </summary>
		private float							_step;

		////////////////////////////////////////////////////////////
		//	Init	
		//////////////////////////////////////////////////////////

		private bool							_messagesRegistered;

		/// <summary>
		/// Hides the countdown text and the fill until FirstStart, remembers the designed anchored
		/// position, then parks the panel at -2 times that Y; for a resting Y of 50 it starts at
		/// -100, and ShowCoroutine later slides it back from there.
		/// </summary>
		private void Start()
		{
			RegisterMessages();

			_timeText.gameObject.SetActive(false);

			_energyFill.gameObject.SetActive(false);

			RectTransform myTransform = GetComponent<RectTransform>();

			_originAnchoredPosition = myTransform.anchoredPosition;

			float newY = _originAnchoredPosition.y * -2f;

			myTransform.anchoredPosition = new Vector2(myTransform.anchoredPosition.x, newY);
		}

		private void OnDestroy()
		{
			UnregisterMessages();
		}

		////////////////////////////////////////////////////////////
		//	Messages	
		//////////////////////////////////////////////////////////

		private void RegisterMessages()
		{
			_messagesRegistered = true;

			MessengerGlobal<bool, bool>.AddListener(		"COMMON_MOVE_PROCESSED", 		MoveProcessed);
			MessengerGlobal<Player, Player>.AddListener(	"COMMON_PLAYER_CHANGED_END", 	PlayerChangedEnd);
			MessengerGlobal<Player>.AddListener(			"UI_START_ENERGY_BAR",			FirstStart);
			MessengerGlobal<float, float, float>.AddListener(		"UI_TIMER_TICK",		TimerTick);
			MessengerGlobal<Player>.AddListener(			"SHOW_ENERGY_BAR", 				Show);
			MessengerGlobal<bool>.AddListener("INGAME_PAUSE", 	GamePaused);
			MessengerGlobal<bool>.AddListener("INGAME_UNPAUSE_FINISHED", GameUnpaused);

		}

		private void UnregisterMessages()
		{
			// OnDestroy can run for an object whose Start never ran, so removal is skipped unless
			// registration happened.
			if( !_messagesRegistered )
				return;

			MessengerGlobal<bool, bool>.RemoveListener(		"COMMON_MOVE_PROCESSED", 		MoveProcessed);
			MessengerGlobal<Player, Player>.RemoveListener(	"COMMON_PLAYER_CHANGED_END", 	PlayerChangedEnd);	
			MessengerGlobal<Player>.RemoveListener(			"UI_START_ENERGY_BAR",			FirstStart);
			MessengerGlobal<float, float, float>.RemoveListener(		"UI_TIMER_TICK",		TimerTick);
			MessengerGlobal<Player>.RemoveListener(			"SHOW_ENERGY_BAR", 				Show);
			MessengerGlobal<bool>.RemoveListener("INGAME_PAUSE", 	GamePaused);
			MessengerGlobal<bool>.RemoveListener("INGAME_UNPAUSE_FINISHED", GameUnpaused);
		}

		////////////////////////////////////////////////////////////
		//	Core reactions	
		//////////////////////////////////////////////////////////

		private void FirstStart(Player actualPlayer)
		{
			// The full-width scale must be read before the scale is zeroed below; the bar then
			// grows from 0 to full through Update once Refill sets the target.
			_originLocalScaleX = 								_energyFill.rectTransform.localScale.x;

			_step = _originLocalScaleX * 0.34f;

			_expectedProgress = 								_originLocalScaleX;

			_energyFill.gameObject.SetActive(true);

			_energyFill.rectTransform.localScale = 				new Vector2(0.0f, _energyFill.rectTransform.localScale.y);

			// Colours are applied at once here, while Refill only sets the lerp targets.
			SetColor(_colorScheme.FillColor(actualPlayer.Id), 	_colorScheme.TimeColor(actualPlayer.Id));

			_scrollEdgeParticlesIncrement.Play();

			// Refill gets the controller's current player rather than the message argument; if
			// they differ, Update blends from actualPlayer's colours towards the other player's.
			Refill(GameController.Get().PlayersController.GetActualPlayer);
		}

		private void Show(Player player)
		{
			StartForkCoroutine(ShowCoroutine(player));
		}

		private void GamePaused(bool value)
		{
			// Deactivating stops Update and makes Refill return early, so a player change during a
			// pause does not refill the bar.
			gameObject.SetActive(false);
		}

		private void GameUnpaused(bool value)
		{
			gameObject.SetActive(true);
		}

		private Vector2 _originAnchoredPosition;

		/// <summary>
		/// Jumps to the off-screen Y and moves back over the total distance |-2y| + |y| = 3|y|; for
		/// y = 50 that is 150 units, covered in 15 frames.
		/// </summary>
		private IEnumerator ShowCoroutine(Player player)
		{
			SetColor(_colorScheme.FillColor(player.Id), _colorScheme.TimeColor(player.Id));

			RectTransform myTransform = GetComponent<RectTransform>();

			float newY = _originAnchoredPosition.y * -2f;

			float progress = Mathf.Abs(newY) + Mathf.Abs(_originAnchoredPosition.y);

			float step = 10f;

			myTransform.anchoredPosition = new Vector2(myTransform.anchoredPosition.x, newY);

			while( progress > 0 )
			{
				// Moves 10 units per frame towards the resting Y regardless of frame time, and snaps
				// onto it on the last step so it never overshoots.
				myTransform.anchoredPosition = new Vector2(myTransform.anchoredPosition.x, myTransform.anchoredPosition.y + Mathf.Sign(_originAnchoredPosition.y - newY) * step);

				progress -= step;

				if( progress <= 0 )
					myTransform.anchoredPosition = new Vector2(myTransform.anchoredPosition.x, _originAnchoredPosition.y);

				yield return null;
			}
		}

		private void TimerTick(float time, float roundTime, float warningTime)
		{
			// Only the warning window is shown: with warningTime 10 and time 4.7 the text reads 4,
			// because the cast truncates, and the fill is 0.47.
			if( time <= warningTime )
			{
				if( !_timeText.gameObject.activeInHierarchy )
					_timeText.gameObject.SetActive(true);

				_timeText.text = string.Empty + (int)time;

				_timeFill.fillAmount = time / warningTime;

				FireTimeTickParticles();

				// AUDIO
				if( time <= (warningTime * 0.5f) )
				{
					// In the second half of the window (5 seconds or less for warningTime 10),
					// each tick beeps while time is positive and plays the time-out sound for
					// ticks at 0 or below.
					if( time > 0 )
						valdetix.GameCtrl.Push(new Actions.StartSfx("Time_WarningBeep"));
					else
						valdetix.GameCtrl.Push(new Actions.StartSfx("Time_Out"));
				}
			}
		}

		/// <summary>
		/// Ignored when the bar is already empty or when the move ended the time; otherwise the
		/// target drops by one step and is clamped at 0, and Update animates the shrink.
		/// </summary>
		private void MoveProcessed(bool playerChanged, bool timeIsUp)
		{
			if( _expectedProgress <= 0f ||
				timeIsUp
			  )
				return;

			_expectedProgress -= _step;

			_scrollEdgeParticlesDecrement.Play();

			if( _expectedProgress < 0 )
				_expectedProgress = 0;
		}

		private void PlayerChangedEnd(Player previousPlayer, Player newPlayer)
		{
			Refill(newPlayer);
		}

		////////////////////////////////////////////////////////////
		//	Actions
		//////////////////////////////////////////////////////////

		private void Refill(Player actualPlayer)
		{
			// Returns before changing anything while the panel is inactive, so the target, the
			// colours and the time fill stay as they were.
			if( !gameObject.activeInHierarchy )
				return;

			_timeText.gameObject.SetActive(false);

			StartForkCoroutine(RefillTimeFill());

			// Increment particles play only when the target is not already full; UpdateProgress
			// stops them once the gap is under 10%.
			if( _expectedProgress != _originLocalScaleX )
				_scrollEdgeParticlesIncrement.Play();

			_expectedProgress = 								_originLocalScaleX;

			_expectedFillColor = 								_colorScheme.FillColor(actualPlayer.Id);

			_expectedTimeColor = 								_colorScheme.TimeColor(actualPlayer.Id);
		}

		/// <summary>
		/// Raises the time fill by 0.01 per frame regardless of frame time, so refilling from 0
		/// takes 100 frames; it ends as soon as the fill reaches 1.
		/// </summary>
		private IEnumerator RefillTimeFill()
		{
			while( _timeFill.fillAmount < 1 )
			{
				_timeFill.fillAmount += 0.01f;

				yield return null;
			}
		}

		////////////////////////////////////////////////////////////
		//	Visualization
		//////////////////////////////////////////////////////////
	
		private void Update()
		{
			// The fill stays inactive until FirstStart, so nothing animates before
			// _originLocalScaleX and the targets exist.
			if( !_energyFill.gameObject.activeInHierarchy )
				return;

			UpdateColor();

			UpdateProgress();
		}

		private void UpdateColor()
		{
			// Stops only when both colours already match exactly; otherwise it blends the images
			// and the time text with the same lerp factor as the bar.
			if( _energyFill.color == _expectedFillColor &&
				_timeFill.color == _expectedTimeColor
			  )
				return;

			SetColor(
						Color.Lerp(_energyFill.color, 	_expectedFillColor, _energyLerpSpeed * Time.deltaTime),
						Color.Lerp(_timeText.color, 	_expectedTimeColor, _energyLerpSpeed * Time.deltaTime)
					);
		}

		private void UpdateProgress()
		{
			// The lerp only approaches the target, so Mathf.Approximately ends the animation once
			// the scale is within float tolerance.
			if( Mathf.Approximately(_energyFill.rectTransform.localScale.x, _expectedProgress) )
				return;

			float remainingGap = Mathf.Abs(_energyFill.rectTransform.localScale.x - _expectedProgress);

			if( _scrollEdgeParticlesDecrement.isPlaying || _scrollEdgeParticlesIncrement.isPlaying )
			{
				// Edge particles stop when less than 10% of full width remains, for example a gap
				// under 0.1 for a full scale of 1, not when the target is reached.
				if( remainingGap < (_originLocalScaleX) * 0.1f )
				{
					_scrollEdgeParticlesIncrement.Stop();
					_scrollEdgeParticlesDecrement.Stop();
				}
			}

			float progress = Mathf.Lerp( 		_energyFill.rectTransform.localScale.x, 
							   					_expectedProgress,
							   					_energyLerpSpeed * Time.deltaTime
							 		);

			_energyFill.rectTransform.localScale = 		new Vector2(progress, _energyFill.rectTransform.localScale.y);
		}

		/// <summary>
		/// The fill colour goes to every listed image and the text colour to the countdown text;
		/// _timeFill is coloured only if it is in the list.
		/// </summary>
		private void SetColor(Color fillColor, Color textColor)
		{
			for( int i = 0; i < _imagesForColorize.Count; i++ )
			{
				_imagesForColorize[i].color = fillColor;
			}

			_timeText.color = textColor;
		}

		/// <summary>
		/// Plays the first idle system, so rapid ticks overlap on separate systems; if all are
		/// playing, this tick fires none.
		/// </summary>
		private void FireTimeTickParticles()
		{
			for(int i = 0; i < _timeTickParticles.Count; i++)
			{
				if( _timeTickParticles[i].isPlaying )
					continue;

				_timeTickParticles[i].Play();
				break;
			}
		}

		////////////////////////////////////////////////////////////
		//	Helper classes
		//////////////////////////////////////////////////////////

		[System.Serializable]
		private class ColorsDefinition
		{
			[SerializeField]
			public Color _fillColorPlayer0;

			[SerializeField]
			public Color _fillColorPlayer1;

			[SerializeField]
			public Color _fillColorPlayer2;

			[SerializeField]
			public Color _fillColorPlayer3;

			[SerializeField]
			public Color _timeColorPlayer0;

			[SerializeField]
			public Color _timeColorPlayer1;

			[SerializeField]
			public Color _timeColorPlayer2;

			[SerializeField]
			public Color _timeColorPlayer3;

			/// <summary>
			/// Maps player ids 0 to 3 to the inspector colours; any other id gets white, and
			/// TimeColor follows the same mapping.
			/// </summary>
			public Color FillColor(int playerId)
			{
				switch(playerId)
				{
					case 0: return _fillColorPlayer0;
					case 1: return _fillColorPlayer1;
					case 2: return _fillColorPlayer2;
					case 3: return _fillColorPlayer3;
				}

				return Color.white;
			}

			public Color TimeColor(int playerId)
			{
				switch(playerId)
				{
					case 0: return _timeColorPlayer0;
					case 1: return _timeColorPlayer1;
					case 2: return _timeColorPlayer2;
					case 3: return _timeColorPlayer3;
				}

				return Color.white;
			}
		}
	}
}
