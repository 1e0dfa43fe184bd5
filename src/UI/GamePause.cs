/*
 * Runs the in-game pause menu: Process toggles between Pause and Unpause, which show or hide the
 * menu through animator triggers and broadcast global pause messages that other panels react to. A
 * polling coroutine started from Update rechecks every 0.2 seconds whether the pause button should
 * be visible, and the shared _pauseBtnVisibilityTestInProgress flag lets only one check run at a
 * time. The menu also hides when the character customization screen opens from the pause menu and
 * returns when it closes. Each time it shows, its buttons and glow take the current player's
 * sprite and colour.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UI
{
	public class GamePause : valdetix.MonoBehaviourExtend 
	{
		/// <summary>
		/// True between Pause and Unpause; both return early when the state already matches, so
		/// repeated calls broadcast nothing.
		/// </summary>
		private bool					_paused;

		[SerializeField]
		private Animator				_animator;

		[SerializeField]
		private GameObject				_pauseBtn;

		[SerializeField]
		private GameObject				_corePanel;

		[SerializeField]
		private List<Button>			_buttons;

		[SerializeField]
		private List<Sprite>			_buttonSprites;

		[SerializeField]
		private GameObject				_glow;

		[SerializeField]
		private List<Color>				_glowColors;

		private Common.GameController 	_gameController;

		/// <summary>
		/// Fetched on first use and cached.
		/// </summary>
		private Common.GameController GameController
		{
			get
			{
				if( _gameController == null )
					_gameController = Common.GameController.Get();

				return _gameController;
			}
		}

		////////////////////////////////////////////////////////////
		//	Actions
		//////////////////////////////////////////////////////////

		public void RestartLevel()
		{
			// Disables the menu and pushes a click sound, the clouds transition and a scene
			// restart, in that order; the restart targets the currently loaded level.
			valdetix.GameCtrl.Push(new Actions.StartSfx("Button_Click"));

			gameObject.SetActive(false);

			valdetix.GameCtrl.Push(new Actions.ShowUIClouds(0f) { UseCoroutine = true });

			valdetix.GameCtrl.Push(new Actions.RestartScene(Application.loadedLevel));
		}

		public void GoToMainMenu()
		{
			valdetix.GameCtrl.Push(new Actions.StartSfx("Button_Click"));

			gameObject.SetActive(false);
			
			valdetix.GameCtrl.Push(new Actions.ShowUIClouds(0f) { UseCoroutine = true });

			// Same sequence as RestartLevel, but the restart targets the main menu scene from
			// Config.
			valdetix.GameCtrl.Push(new Actions.RestartScene(Common.Config.SCENE_MAINMENU));
		}

		public void ProcessPauseButton()
		{
			valdetix.GameCtrl.Push(new Actions.StartSfx("Button_Click"));

			Process();
		}

		public void Process()
		{
			if( _paused )
				Unpause();
			else
				Pause();
		}

		////////////////////////////////////////////////////////////
		//	Event handlings
		//////////////////////////////////////////////////////////

		private void Start()
		{
			MessengerGlobal<int>.AddListener("COMMON_GAME_CONTROLLER_STARTED", 		OnGameControllerReady);
			MessengerGlobal<int>.AddListener("UI_CHARACTER_CUSTOMIZATION_SHOWED", 	Hide);
			MessengerGlobal<int>.AddListener("UI_CHARACTER_CUSTOMIZATION_HIDDEN", 	Show);
		}

		private bool _pauseBtnVisibilityTestInProgress;

		private void Update() 
		{
			if( !_pauseBtnVisibilityTestInProgress )
				StartForkCoroutine(PauseBtnVisibilityTestCoroutine());
		}

		/// <summary>
		/// Waits 0.2 s, then shows the button only while the game is not paused, the controller is
		/// ready and no coroutine, raised arrow, catapult sequence or next-player action is in
		/// progress; otherwise it hides the button. Clearing the flag at the end lets the next
		/// Update start another check.
		/// </summary>
		private IEnumerator PauseBtnVisibilityTestCoroutine()
		{
			_pauseBtnVisibilityTestInProgress = true;

			yield return new WaitForSeconds(0.2f);

			if( !_paused &&
				GameController.IsReady &&
				GameController.RunningCoroutine == string.Empty &&
				!GameController.SomeArrowIsUp &&
				!GameController.CatapultSequenceInProgress &&
				!Common.GameController.Get().NextPlayerActionInProgress
			  )
			{
				if( !_pauseBtn.gameObject.activeInHierarchy )
					_pauseBtn.gameObject.SetActive(true);
			}
			else
			{
				if( _pauseBtn.gameObject.activeInHierarchy )
					_pauseBtn.gameObject.SetActive(false);
			}

			_pauseBtnVisibilityTestInProgress = false;
		}

		private void OnDestroy()
		{
			MessengerGlobal<int>.RemoveListener("COMMON_GAME_CONTROLLER_STARTED", 		OnGameControllerReady);

			MessengerGlobal<int>.RemoveListener("UI_CHARACTER_CUSTOMIZATION_SHOWED", 	Hide);
			MessengerGlobal<int>.RemoveListener("UI_CHARACTER_CUSTOMIZATION_HIDDEN", 	Show);
		}

		////////////////////////////////////////////////////////////
		//	Show and hide visibility
		//////////////////////////////////////////////////////////

		private void OnGameControllerReady(int sequence)
		{
			if( sequence == 2 )
			{
				_pauseBtn.gameObject.SetActive(true);
			}
		}

		private void Pause()
		{
			if( _paused )
				return;

			Show();

			_paused = true;

			// EnergyPanelNew deactivates itself on this message.
			MessengerGlobal<bool>.Broadcast("INGAME_PAUSE", true);
		}

		private void Unpause()
		{
			if( !_paused )
				return;

			Hide();

			_paused = false;

			MessengerGlobal<bool>.Broadcast("INGAME_UNPAUSE", true);
		}

		private void Show(int value)
		{
			// Customization messages carry where it was opened from; only PAUSE reacts.
			if( value != (int)CharacterCustomization.Customization.OpenFrom.PAUSE )
				return;

			Show();
		}

		private void Show()
		{
			// The current player's id indexes both _buttonSprites and _glowColors, so each list
			// needs an entry for every possible id.
			int playerId = Common.GameController.Get().PlayersController.GetActualPlayer.Id;

			for(int i = 0; i < _buttons.Count; i++)
			{
				Image image = _buttons[i].gameObject.GetComponent<Image>();

				image.overrideSprite = _buttonSprites[playerId];
			}

			Image glowImage = _glow.GetComponent<Image>();

			glowImage.color = _glowColors[playerId];

			_corePanel.SetActive(true);

			_animator.SetTrigger("Show");
		}

		private void Hide(int value)
		{
			if( value != (int)CharacterCustomization.Customization.OpenFrom.PAUSE )
				return;

			Hide();
		}

		private void Hide()
		{
			_corePanel.SetActive(true);

			_animator.SetTrigger("Hide");
		}
	}
}
