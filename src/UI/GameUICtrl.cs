/*
 * Exposes in-game UI pieces (health bars, vote control, skip button, customization screen and
 * next-player animation) to other code, and switches to the result screen when a health bar
 * reports empty. Start subscribes to that message and may disable the skip button from Config, and
 * OnDestroy unsubscribes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

using Common;

namespace UI
{
	using UI.CharacterCustomization;
	using UI.Result;

	public class GameUICtrl : valdetix.MonoBehaviourExtend 
	{
		[SerializeField]
		private NextPlayerUI 							_nextPlayerUI;

		[SerializeField]
		private VotePlayerUICtrl						_votePlayerUICtrl;

		[SerializeField]
		private GameObject 								_resultCoreObject;

		[SerializeField]
		private GameObject								_resultBgObject;

		[SerializeField]
		private GameObject 								_energyPanel;

		[SerializeField]
		private Customization							_characterCustomization;

		[SerializeField]
		private List<HealthBar> 						_healthBars;

		[SerializeField]
		private Button									_skipButton;

		public List<HealthBar> HealthBars
		{
			get { return _healthBars; }
		}

		public VotePlayerUICtrl VotePlayerCtrl
		{
			get { return _votePlayerUICtrl; }
		}

		public void DisableSkipButton()
		{
			_skipButton.interactable = false;

			_skipButton.gameObject.SetActive(false);
		}

		public void ShowCharacterCustomizationUI()
		{
			valdetix.GameCtrl.Push(new Actions.StartSfx("Button_Click"));

			_characterCustomization.Show();
		}

		public void HideCharacterCustomizationUI()
		{
			valdetix.GameCtrl.Push(new Actions.StartSfx("Button_Click"));

			_characterCustomization.Hide();
		}

		/// <summary>
		/// Find returns null when there is no child named Bg, and the call then throws; the object,
		/// that child and the Show trigger are set in this order.
		/// </summary>
		public void ShowNextPlayerAnimation()
		{
			_nextPlayerUI.gameObject.SetActive(true);

			_nextPlayerUI.gameObject.transform.Find("Bg").gameObject.SetActive(true);

			_nextPlayerUI.gameObject.GetComponent<Animator>().SetTrigger("Show");
		}

		public bool NextPlayerAnmInProgress
		{
			get { return _nextPlayerUI.InProgress; }
		}

		////////////////////////////////////////////////////////////
		//	Init
		//////////////////////////////////////////////////////////

		private void Start()
		{
			MessengerGlobal<int>.AddListener("INGAME_HEALTH_BAR_EMPTY", HealthBarEmpty);

			if( Config.Instance.SkipButtonDisabled )
			{
				DisableSkipButton();
			}
		}

		private void OnDestroy()
		{
			MessengerGlobal<int>.RemoveListener("INGAME_HEALTH_BAR_EMPTY", HealthBarEmpty);
		}

		/// <summary>
		/// Silences the music, pauses the game timer and swaps the energy panel for the result
		/// screen; the id carried by the message is passed to ResultCtrl as the winner, together
		/// with the level id.
		/// </summary>
		private void HealthBarEmpty(int playerId)
		{
			valdetix.Sys.Singleton<MusicCtrl>.Instance.SetVolume(0f, false, 2f);

			GameController.Get().PauseTimer();

			_resultBgObject.SetActive(true);

			_resultCoreObject.SetActive(true);

			_energyPanel.SetActive(false);

			string levelName = Application.loadedLevelName;

			// The level id is the number after the first "ID_" in the scene name, so "Level_ID_12"
			// gives 12; a name without only digits there makes int.Parse throw.
			int levelId = int.Parse(levelName.Substring(levelName.IndexOf("ID_") + 3));

			ResultCtrl resultCtrl = _resultCoreObject.GetComponent<ResultCtrl>();

			resultCtrl.SetWinner(playerId, levelId);

			MessengerGlobal<bool>.Broadcast("HIDE_ENERGY_BAR", true);
		}
	}
}
