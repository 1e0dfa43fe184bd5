/*
 * Drives one purchasable customization item. It keeps the money-buy, coin-buy and use buttons
 * matched to the store's purchased state, and it starts purchases with money or with coins. The
 * outcome comes back through the PRODUCT_PURCHASED, PRODUCT_PURCHASE_CANCELLED and
 * PRODUCT_PURCHASE_FAILED listeners added in Start. A coin purchase stores its price in
 * _coinsForRemove before the request, so the success handler knows to deduct coins. After any
 * success the item is used at once through UseProduct.
 */
using UnityEngine;
using System.Collections;

using valdetix;
using Common;

namespace UI.CharacterCustomization
{
    public class InAppProduct: MonoBehaviourExtend
    {
        private const float BUTTON_HALFSCREEN_VISIBILITY_FACTOR = 0.9f;

        public enum ProductType
        {
            CHARACTER,
            WEAPON,
            HEAD_ITEM
        }

        /// <summary>
        /// Store product identifier that handlers compare incoming ids against; the names "TRIX"
        /// and "FREE" switch on special button and purchase paths.
        /// </summary>
        [SerializeField] string _productName;
        /// <summary>
        /// A value of -1 makes UpdateButtons hide the coin button.
        /// </summary>
        [SerializeField] int _coinsPrice = 1;
        [SerializeField] GameObject _buyBtn;
        [SerializeField] GameObject _buyForCoinsBtn;
        [SerializeField] GameObject _useButton;
        [SerializeField] CoinsCounter _coinsCounter;
        [SerializeField] ProductType _productType;
        /// <summary>
        /// Optional; only the money path shows it, and all three result handlers hide it.
        /// </summary>
        [SerializeField] GameObject _connectingObj;
        [SerializeField] UnityEngine.UI.Text _moneyPriceText;
        [SerializeField] UnityEngine.UI.Text _coinsPriceText;
        [SerializeField] HalfScreenScale _modelHalfScreenScale;
        [SerializeField] ParticleSystem _particleSystem;

        GameObject _modelLocator;
        /// <summary>
        /// Set once a price has been written, so later UpdateButtons calls leave the text alone.
        /// </summary>
        bool _coinsPriceTextInitialized;
        bool _moneyPriceTextInitialized;

        /// <summary>
        /// Set in Start after the listeners are added, so OnDestroy removes nothing if Start never
        /// ran.
        /// </summary>
        bool _messagesRegistered;

        /// <summary>
        /// True only while PurchaseSuccesful calls UseProduct, so the use broadcast can tell a
        /// fresh purchase from a plain use.
        /// </summary>
        bool _justPurchased;
        /// <summary>
        /// Coin cost of a pending coin purchase; zero means none is pending, so a money purchase's
        /// success deducts nothing.
        /// </summary>
        int _coinsForRemove;

        float _halfScreenFactor;

        public ProductType GetProductType
        {
            get { return _productType; }
        }

        /// <summary>
        /// Takes the first child of ModelLocator's first child; throws if either is missing.
        /// </summary>
        public GameObject ProductModel()
        {
            return ModelLocator().transform.GetChild (0).transform.GetChild (0).gameObject;
        }

        /// <summary>
        /// The "TRIX" item only opens an external page. Otherwise a missing or empty product list
        /// shows a message with the store's failure text. An already purchased product does
        /// nothing. Any other product sends the request with false as the second argument, and the
        /// connecting indicator stays on until a result handler turns it off.
        /// </summary>
        public void PurchaseProduct()
        {
            if (_productName == "TRIX")
            {
                Application.OpenURL("http://www.gamestudio.example/Projects/Lilows2/WebRedirect/Trix.html");
            }
            else
            {
                if ((AppStoreKit.Instance.Products == null) || (AppStoreKit.Instance.Products.Count == 0))
                {
                    string message = "Purchases not available. Check Your internet connection. (" + AppStoreKit.Instance.ProductListRequestFailedMsg + ")";
                    MessengerGlobal<string, string, int>.Broadcast("SHOW_MESSAGE_PANEL", string.Empty, message, 1);
                }
                else
                {
                    if (!AppStoreKit.Instance.IsInAppProductPurchased(_productName))
                    {
                        if (_connectingObj != null)
                            _connectingObj.SetActive(true);

                        AppStoreKit.Instance.PurchaseInAppProduct(_productName, false);
                        GameCtrl.Push(new Actions.StartSfx("Button_Click"));
                    }
                }
            }
        }

        /// <summary>
        /// With 20 coins and a price of 30 it broadcasts UI_NEED_COINS with 30 and stops; with 30
        /// or more it goes straight to UnlockForCoinsConfirmed.
        /// </summary>
        public void UnlockForCoins()
        {
            int coinsCount = AppStoreKit.Instance.GetActualCoinsCount();
            if (coinsCount < _coinsPrice)
            {
                MessengerGlobal<int>.Broadcast("UI_NEED_COINS", _coinsPrice);
                GameCtrl.Push(new Actions.StartSfx("Button_Click"));
                return;
            }
            UnlockForCoinsConfirmed(_coinsPrice, _productName);
        }

        /// <summary>
        /// Also the UI_BUY_FOR_COINS_CONFIRMED listener, so the id check makes only the matching
        /// item act. The price is stored before the request so PurchaseSuccesful can deduct it; the
        /// request passes true where PurchaseProduct passes false.
        /// </summary>
        public void UnlockForCoinsConfirmed(int price, string productId)
        {
            if (productId != _productName) return;

            _coinsForRemove = price;
            AppStoreKit.Instance.PurchaseInAppProduct (_productName, true);
            GameCtrl.Push(new Actions.StartSfx("Button_Click"));
        }

        /// <summary>
        /// Broadcasts only for a purchased or "FREE" product, passing this item and _justPurchased.
        /// </summary>
        public void UseProduct()
        {
            if (_productName == "TRIX")
            {
                Application.OpenURL("http://www.gamestudio.example/Projects/Lilows2/WebRedirect/Trix.html");
            }
            else
            {
                if ((AppStoreKit.Instance.IsInAppProductPurchased(_productName)) || (_productName == "FREE"))
                    MessengerGlobal<InAppProduct, bool>.Broadcast("CUSTOMIZATION_USE_PRODUCT", this, _justPurchased);
            }
        }

        /// <summary>
        /// Sets the buttons before any listener exists; OnEnable repeats this each time the item is
        /// activated.
        /// </summary>
        void Awake()
        {
            UpdateButtons();
        }

        void Start()
        {
            MessengerGlobal<int , string>.AddListener("UI_BUY_FOR_COINS_CONFIRMED", UnlockForCoinsConfirmed);

            MessengerGlobal<string>.AddListener("PRODUCT_PURCHASED", PurchaseSuccesful);
            MessengerGlobal<string>.AddListener("PRODUCT_PURCHASE_CANCELLED", PurchaseCancelled);
            MessengerGlobal<string>.AddListener("PRODUCT_PURCHASE_FAILED", PurchaseFailed);

            _messagesRegistered = true;

            if (_productType == ProductType.CHARACTER)
            {
                StartForkCoroutine(StartDelayedIdleAnimation());
            }
        }

        void OnEnable()
        {
            UpdateButtons();
        }

        void OnDestroy()
        {
            if (_messagesRegistered == false)
                return;

             MessengerGlobal<int , string>.RemoveListener("UI_BUY_FOR_COINS_CONFIRMED", UnlockForCoinsConfirmed);

             MessengerGlobal<string>.RemoveListener("PRODUCT_PURCHASED", PurchaseSuccesful);
             MessengerGlobal<string>.RemoveListener("PRODUCT_PURCHASE_CANCELLED", PurchaseCancelled);
             MessengerGlobal<string>.RemoveListener("PRODUCT_PURCHASE_FAILED", PurchaseFailed);
        }

        /// <summary>
        /// Only the purchased item reacts. For a coin purchase, a balance of 50 and a cost of 30
        /// leave 20; that value is stored and handed to the counter with animation. UI_REMOVE_COINS
        /// then carries _coinsPrice. The item plays its particles and is used at once with
        /// _justPurchased true.
        /// </summary>
        void PurchaseSuccesful(string productId)
        {
            if (productId != _productName) return;
            Debug.Log("========== InAppProduct - PurchaseSuccesful(string productId) - product:" + productId);

            UpdateButtons();

            if (_connectingObj != null)
                _connectingObj.SetActive(false);

            if (_coinsForRemove != 0)
            {
                int coinsCount = AppStoreKit.Instance.GetActualCoinsCount();
                int newCoinsCount = coinsCount - _coinsForRemove;

                AppStoreKit.Instance.SetActualCoinsCount(newCoinsCount);
                _coinsCounter.SetValue(newCoinsCount, false);

                _coinsForRemove = 0;

                MessengerGlobal<int>.Broadcast("UI_REMOVE_COINS", _coinsPrice);
            }
            _particleSystem.Play();
            _justPurchased = true;
            UseProduct();
            _justPurchased = false;
        }

        /// <summary>
        /// Has no id check, so every listening item hides its indicator and drops any pending coin
        /// cost on any cancellation.
        /// </summary>
        void PurchaseCancelled(string productId)
        {
            Debug.Log("!!!!!!!!!! InAppProduct - PurchaseCancelled(string productId) - product:" +  productId);
            if (_connectingObj != null)
                _connectingObj.SetActive(false);

            _coinsForRemove = 0;
        }

        /// <summary>
        /// Only the message is filtered by id; every item still hides its indicator and clears its
        /// pending coin cost.
        /// </summary>
        void PurchaseFailed(string productId)
        {
            Debug.Log("!!!!!!!!!! InAppProduct - PurchaseFailed(string productId) - product:" +  productId);
            // Only the failed product's own item shows the message, so it is shown once.
            if (productId == _productName)
                MessengerGlobal<string, string, int>.Broadcast("SHOW_MESSAGE_PANEL", "FAILED", "Unable to purchase product at this time.", 1);

            if (_connectingObj != null)
                _connectingObj.SetActive(false);

            _coinsForRemove = 0;
        }

        /// <summary>
        /// Other items wait a random 0 to 1.5 seconds before firing the Start trigger, so several
        /// characters do not start in step. The model from ProductModel needs an Animator.
        /// </summary>
        IEnumerator StartDelayedIdleAnimation()
        {
            if (_productName == "TRIX")
                yield break;

            yield return new WaitForSeconds(Random.Range(0f, 1.5f));

            ProductModel().GetComponent<Animator>().SetTrigger("Start");
            yield break;
        }

        /// <summary>
        /// Later blocks override earlier ones, so order matters. Purchase state is applied first,
        /// then the -1 coin price and "FREE" overrides. Next, the use button is recomputed from
        /// whether either buy button is active in the hierarchy. Last, "TRIX" forces the money and
        /// use buttons on. For example, an unpurchased "FREE" item with price -1 ends with both buy
        /// buttons hidden and use interactable.
        /// </summary>
        void UpdateButtons()
        {
            if (AppStoreKit.Instance.IsInAppProductPurchased(_productName))
            {
                _buyBtn.GetComponent<UnityEngine.UI.Button>().interactable = false;
                _buyBtn.gameObject.SetActive(false);

                _buyForCoinsBtn.GetComponent<UnityEngine.UI.Button>().interactable = false;
                _buyForCoinsBtn.gameObject.SetActive(false);

                _useButton.GetComponent<UnityEngine.UI.Button>().interactable = true;
            }
            else
            {
                _buyBtn.gameObject.SetActive(true);
                _buyBtn.GetComponent<UnityEngine.UI.Button>().interactable = true;

                _buyForCoinsBtn.gameObject.SetActive(true);
                _buyForCoinsBtn.GetComponent<UnityEngine.UI.Button>().interactable = true;
                UpdateCoinsPriceText();
                UpdateMoneyPriceText();

                _useButton.GetComponent<UnityEngine.UI.Button>().interactable = false;
            }

            if (_coinsPrice == -1)
            {
                _buyForCoinsBtn.GetComponent<UnityEngine.UI.Button>().interactable = false;
                _buyForCoinsBtn.gameObject.SetActive(false);
            }
            if (_productName == "FREE")
            {
                _buyBtn.GetComponent<UnityEngine.UI.Button>().interactable = false;
                _buyBtn.gameObject.SetActive(false);
				_useButton.GetComponent<UnityEngine.UI.Button>().interactable = true;
			}

			// activeInHierarchy is also false while a parent is inactive.
			_useButton.GetComponent<UnityEngine.UI.Button>().interactable = !(_buyBtn.activeInHierarchy || _buyForCoinsBtn.activeInHierarchy);
			if (_productName == "TRIX")
			{
				UpdateMoneyPriceText();
				_buyBtn.GetComponent<UnityEngine.UI.Button>().interactable = true;
				_buyBtn.gameObject.SetActive(true);
				_useButton.GetComponent<UnityEngine.UI.Button>().interactable = true;
			}
        }

        /// <summary>
        /// Reruns UpdateButtons only when HalfScreenFactor changes, then caches it.
        /// </summary>
        void Update()
        {
            if (_halfScreenFactor == _modelHalfScreenScale.HalfScreenFactor)
                return;

            UpdateButtons ();
            _halfScreenFactor = _modelHalfScreenScale.HalfScreenFactor;
        }

        /// <summary>
        /// Writes once, so later changes to _coinsPrice are not shown.
        /// </summary>
        void UpdateCoinsPriceText()
        {
            if (_buyForCoinsBtn == null)
                return;

            if (_coinsPriceTextInitialized == true)
                return;

            _coinsPriceText.text = string.Empty + _coinsPrice;
            _coinsPriceTextInitialized = true;
        }

        void UpdateMoneyPriceText()
        {
            if (_buyBtn == null)
                return;

            if (_moneyPriceTextInitialized == true)
                return;

            if (_productName == "TRIX")
            {
                _moneyPriceText.text = "TRIX";
                _moneyPriceTextInitialized = true;
                _moneyPriceText.gameObject.SetActive(true);
                return;
            }

            // A missing list, or a product not found in it, hides the text without setting the
            // flag, so the next UpdateButtons tries again.
            if (AppStoreKit.Instance.Products == null)
            {
                _moneyPriceText.gameObject.SetActive(false);
                return;
            }

            StoreKitProduct product = AppStoreKit.Instance.Products.Find(x => x.productIdentifier == _productName);
            if (product != null)
            {
                _moneyPriceText.text = string.Empty + product.formattedPrice;
                _moneyPriceTextInitialized = true;
            }

            _moneyPriceText.gameObject.SetActive(product != null);
        }

        /// <summary>
        /// Looks up the direct child "ModelLocator" once and caches it; a missing child throws
        /// here.
        /// </summary>
        GameObject ModelLocator()
        {
            if (_modelLocator == null)
            {
                _modelLocator = gameObject.transform.Find ("ModelLocator").gameObject;
            }

            return _modelLocator;
        }
    }
}
