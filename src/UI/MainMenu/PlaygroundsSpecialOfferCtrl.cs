namespace UI.MainMenu {

	using UnityEngine;
	using UnityEngine.UI;
	using System.Collections;
	using System.Collections.Generic;
	using System.Globalization;
	using valdetix;
	using Sys = valdetix.Sys;

	/// <summary>
	/// Shows the price of the all-playgrounds bundle next to the summed prices of the single packs
	/// it replaces.
	/// </summary>
	public class PlaygroundsSpecialOfferCtrl : MonoBehaviourExtend {

		[SerializeField] private GameObject _buttonContainer;
		[SerializeField] private Text       _specialPriceText;
		[SerializeField] private Text       _originalPriceText;

		private void Start() {
			_buttonContainer.SetActive(false);
			StartForkCoroutine(InAppPurchasesTestCoroutine());

			MessengerGlobal<ScrollRecord>.AddListener("UI_TITLE_GRAPHICS_UPDATED",TitleGraphicsUpdated);
		}

		private void OnDestroy() {
			MessengerGlobal<ScrollRecord>.RemoveListener("UI_TITLE_GRAPHICS_UPDATED",TitleGraphicsUpdated);
		}

		private void TitleGraphicsUpdated(ScrollRecord scrollRecord) {
			if (scrollRecord.InAppProductId == "FREE") {
				_buttonContainer.SetActive(false);
				return;
			}
			_buttonContainer.SetActive(!Sys.Singleton<Common.AppStoreKit>.Instance.IsInAppProductPurchased(scrollRecord.InAppProductId));
		}

		private IEnumerator InAppPurchasesTestCoroutine() {
			_originalPriceText.gameObject.SetActive(false);
			// Waits until the store has returned its product list.
			while (Sys.Singleton<Common.AppStoreKit>.Instance.Products == null) {
				yield return null;
			}

			Common.StoreKitProduct product	= null;
			var oldPrice					= 0.0f;

			for (int i = 0; i < Sys.Singleton<Common.AppStoreKit>.Instance.Products.Count; i++) {
				product = Sys.Singleton<Common.AppStoreKit>.Instance.Products[i];
				// Sums every product whose id contains one of the three playground names, e.g.
				// 1.99 + 1.99 + 2.99 = 6.97.
				if ( product.productIdentifier.IndexOf("GreenIsland_") != -1 || product.productIdentifier.IndexOf("FrozenLake_") != -1 || product.productIdentifier.IndexOf("Volcano_") != -1) {
					Debug.Log("**** price origin:" + product.price);
					var price = product.price;
					price = RemoveCurrencyCodeFromPrice(price);
					oldPrice += float.Parse(price, CultureInfo.InvariantCulture);
				}
			}
			if (!Sys.Singleton<Common.AppStoreKit>.Instance.IsInAppProductPurchased("Playground_AllPlayground")) {
				product = Sys.Singleton<Common.AppStoreKit>.Instance.Products.Find( x => {
					return (x.productIdentifier == "Playground_AllPlayground");
				});
				Debug.Assert(product != null,"UI.MainMenu.PlaygroundsSpecialOffserCtrl.InAppPurchasesTestCoroutine() - all playgrounds product not found!!!");
				if (product == null) yield break;
				_specialPriceText.gameObject.SetActive(true);
				_originalPriceText.gameObject.SetActive(true);
				_specialPriceText.text		= product.formattedPrice;
				// The sum is shown with two decimals after the bundle's currency symbol.
				_originalPriceText.text 			= product.currencySymbol + string.Empty + oldPrice.ToString("F2");
			}
		}


		/// <summary>
		/// Keeps only digits and turns every comma or period into a period, so "1,99 €" becomes
		/// "1.99".
		/// </summary>
		private string RemoveCurrencyCodeFromPrice(string price) {
			var priceToCheck = price;
			var resultPrice = string.Empty;
			while (priceToCheck.Length > 0) {
				var charToCheck = (priceToCheck.Length == 1) ? priceToCheck : priceToCheck.Substring(0,1);
				var value = 0;
				if (int.TryParse(charToCheck,out value)) {
					resultPrice += charToCheck;
				} else if (charToCheck.IndexOf(",") != -1 || charToCheck.IndexOf(".") != -1) {
					resultPrice += ".";
				}
				priceToCheck = priceToCheck.Remove(0,1);
			}

			return resultPrice;
		}
	}
}
