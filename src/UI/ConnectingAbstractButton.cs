/*
 * Hides its own GameObject, if active, when a restore or purchase finishes, fails or is cancelled;
 * every outcome handler ignores its argument and calls Hide.
 */
using UnityEngine;
using Common;

namespace UI
{
	public class ConnectingAbstractButton : MonoBehaviour
	{


		void Awake()
		{

		}

		void OnDestroy()
		{

		}

		void RestoreTransactionsFinished()
		{
			Hide();
		}

		void RestoreTransactionsFailed(string productName)
		{
			Hide();
		}

		void PurchaseCancelled(string productName)
		{
			Hide();
		}

		void PurchaseFailed(string productName)
		{
			Hide();
		}

		void PurchaseSuccessful(StoreKitTransaction transaction)
		{
			Hide();
		}


		void Hide()
		{
			if (gameObject.activeInHierarchy)
				gameObject.SetActive(false);
		}



	}
}
