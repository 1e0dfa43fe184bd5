/*
 * Drives a main-menu info panel whose buttons play a click sound and then either show or hide the
 * panel through animator triggers, broadcasting the matching message, or open external web and
 * mail links. The panel starts inactive with its show button visible. Show hides that button and
 * the scroll dots, and HideAnimationFinished restores them and deactivates the panel. Scroll panel
 * messages hide the show button while that panel is open and reveal it again when it closes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.MainMenu
{
	public class InfoPanel : valdetix.MonoBehaviourExtend 
	{
		[SerializeField]
		private GameObject 		_showButtonObj;

		[SerializeField]
		private GameObject 		_scrollDotsObj;

		[SerializeField]
		private GameObject 		_connectingButton;

		[SerializeField]
		private Button 			_restorePurchasesBtn;

		private Animator 		_animator;

		/// <summary>
		/// Only reveals the connecting indicator; the restore button itself is disabled and hidden
		/// in Start.
		/// </summary>
		public void RestoreCompletedTransactionsButton()
		{
			valdetix.GameCtrl.Push(new Actions.StartSfx("Button_Click"));

			if( _connectingButton != null )
				_connectingButton.SetActive(true);
		}

		public void ProcessInfoButton()
		{
			valdetix.GameCtrl.Push(new Actions.StartSfx("Button_Click"));

			Show();

			MessengerGlobal<InfoPanel>.Broadcast("UI_MAIN_MENU_INFO_PANEL_SHOWED", this);
		}

		public void ProcessCloseButton()
		{
			valdetix.GameCtrl.Push(new Actions.StartSfx("Button_Click"));

			Hide();

			MessengerGlobal<InfoPanel>.Broadcast("UI_MAIN_MENU_INFO_PANEL_HIDDEN", this);
		}

		public void ProcessWWWButton()
		{
			valdetix.GameCtrl.Push(new Actions.StartSfx("Button_Click"));

			Application.OpenURL("http://www.studio.example");
		}

		public void ProcessContacUsButton()
		{
			string to = "support@studio.example";

			string subject = MyEscapeURL("Lilows 2 - Contact Us.");

			string body = MyEscapeURL("Help Us improve Your game. Send Your ideas, remarks and problems.");

			// Subject and body are escaped so that spaces and punctuation survive as query
			// parameters.
			Application.OpenURL("mailto:" + to + "?subject=" + subject + "&body=" + body);
		}

		private string MyEscapeURL (string url)
		{
			return WWW.EscapeURL(url).Replace("+","%20");
		}

		public void ProcessSpecialThnxButton()
		{
			valdetix.GameCtrl.Push(new Actions.StartSfx("Button_Click"));

			Application.OpenURL("http://www.studio.example/Projects/Lilows2/WebRedirect/SpecialThanks.html");
		}

		/// <summary>
		/// Hide only sets the trigger; this method completes the hide by deactivating the panel and
		/// showing again the objects that Show hid.
		/// </summary>
		public void HideAnimationFinished()
		{
			gameObject.SetActive(false);

			_showButtonObj.SetActive(true);

			_scrollDotsObj.SetActive(true);
		}

		////////////////////////////////////////////////////////////
		//	Init
		//////////////////////////////////////////////////////////

		private void Start()
		{
			// The animator is cached before the panel deactivates itself, because Show needs it
			// after reactivation.
			_animator = GetComponent<Animator>();

			MessengerGlobal<ScrollRecordDetail>.AddListener("UI_MAIN_MENU_SCROLL_PANEL_SHOWED", ScrollPanelShowed);
			MessengerGlobal<ScrollRecordDetail>.AddListener("UI_MAIN_MENU_SCROLL_PANEL_HIDDEN", ScrollPanelHidden);

			_restorePurchasesBtn.interactable = false;
			_restorePurchasesBtn.gameObject.SetActive(false);

			gameObject.SetActive(false);

			_showButtonObj.SetActive(true);
		}

		private void OnDestroy()
		{
			MessengerGlobal<ScrollRecordDetail>.RemoveListener("UI_MAIN_MENU_SCROLL_PANEL_SHOWED", ScrollPanelShowed);
			MessengerGlobal<ScrollRecordDetail>.RemoveListener("UI_MAIN_MENU_SCROLL_PANEL_HIDDEN", ScrollPanelHidden);
		}

		/// <summary>
		/// Both restore results close the panel the same way the close button does, including its
		/// sound and broadcast.
		/// </summary>
		private void RestoreTransactionsFinished()
		{
			ProcessCloseButton();
		}

		private void RestoreTransactionsFailed(string msg)
		{
			ProcessCloseButton();
		}

		////////////////////////////////////////////////////////////
		//	Show and hide
		//////////////////////////////////////////////////////////

		private void ScrollPanelShowed(ScrollRecordDetail detail)
		{
			_showButtonObj.SetActive(false);
		}

		private void ScrollPanelHidden(ScrollRecordDetail detail)
		{
			_showButtonObj.SetActive(true);
		}

		private void Show()
		{
			gameObject.SetActive(true);

			_showButtonObj.SetActive(false);

			_scrollDotsObj.SetActive(false);

			_animator.SetTrigger("Show");
		}
		
		private void Hide()
		{
			_animator.SetTrigger("Hide");
		}
	}
}
