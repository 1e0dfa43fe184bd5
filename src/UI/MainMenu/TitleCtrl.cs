/*
 * Drives the main menu title area from the page scroller and the in-app store. Each frame it eases
 * a progress value toward the scroller's HalfProgress, or toward 1 while a record detail is open,
 * and moves the title, player counters, lock chain and buy button by it. When the page changes, or
 * a refresh is forced, it shows that page's background and title, shows the chain and buy button
 * only for an unpurchased non-free product, and fills in the price. Purchases run in a coroutine
 * that learns the store's result through flags set by message handlers, then plays the chain
 * unlock animation.
 */
using System.Collections;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Common;
using System.Collections.Generic;

namespace UI.MainMenu
{
    public class TitleCtrl : valdetix.MonoBehaviourExtend
    {
        [SerializeField]
        private ScrollRectSnap _scrollRectSnap;
        
        [SerializeField]
        private Transform _showTrans;
        [SerializeField]
        private Transform _hideTrans;
        [SerializeField]
        private GameObject _titleObj;
        [SerializeField]
        private GameObject _backgroundsContainer;
        [SerializeField]
        private GameObject _titlesContainer;
        [SerializeField]
        private RectTransform _chainRectTransform;

        [SerializeField]
        private Canvas _uiCanvas;

        [SerializeField]
        private GameObject _buyBuyttonLocatorObj;
        [SerializeField]
        private GameObject _buyButtonObj;

        [SerializeField]
        private GameObject _abstractPurchasingBreakButtonObj;
        
        [SerializeField]
        private Text _priceText;

        [SerializeField]
        private LockChainCtrl _lockChainCtrl;
                
        /// <summary>
        /// Starts at -1 so the first refresh differs from any non-negative page index and is
        /// applied.
        /// </summary>
        private int _actualPageIndex = -1;
        [SerializeField]
        private float _progressLerpTimeFactor = 8.0f;
        private float _actualProgress;
        /// <summary>
        /// Set for the whole purchase coroutine, so both purchase buttons ignore clicks until it
        /// ends.
        /// </summary>
        private bool _purchaseProductInProgres;
        private bool _messagesRegistered;
        private Vector3 _origin;

        private bool _scrollDetailShowed;
        
        /// <summary>
        /// Cleared by any of the three purchase result handlers, which ends the coroutine's wait
        /// loop; _purchaseFailed then tells it which way to go.
        /// </summary>
        private bool _purchaseConnectionInProgress;
        
        private bool _purchaseFailed;

        private Vector2 _chainOriginTransform;
        
        private TitlePlayersCount[] _titlePlayersCounters;
        
        public void PurchaseAllPlaygrounds()
        {
            if (_purchaseProductInProgres) return;            
            // When the store product list is missing or empty, the test shows a message panel and
            // returns false; the click sound plays either way, but no purchase starts.
            if (!InAppPurchasesAvailabilityTest())
            {
                valdetix.GameCtrl.Push(new Actions.StartSfx("Button_Click"));
                return;
            }
            valdetix.GameCtrl.Push(new Actions.StartSfx("Button_Click"));
            StartForkCoroutine(PurchaseProductCoroutine("Playground_AllPlayground"));
        }

        public void PurchaseActualProduct()
        {
            if (_purchaseProductInProgres) return;
            if (!InAppPurchasesAvailabilityTest())
            {
                valdetix.GameCtrl.Push(new Actions.StartSfx("Button_Click"));
                return;
            }
            ScrollRecord scrollRecord = null;
            // ActualPageIndex fills scrollRecord with the current page's record, whose
            // InAppProductId is what gets bought.
            _scrollRectSnap.ActualPageIndex(ref scrollRecord);
            valdetix.GameCtrl.Push(new Actions.StartSfx("Button_Click"));
            StartForkCoroutine(PurchaseProductCoroutine(scrollRecord.InAppProductId));
            
        }                

        void Start()
        {
            // Origins are captured before any movement because UpdateTitleGraphicsPosition always
            // offsets from them, not from current positions.
            _chainOriginTransform = _chainRectTransform.anchoredPosition;
            // GetComponentsInChildren without arguments skips inactive objects, so counters that
            // are inactive now, or added later, are never moved.
            _titlePlayersCounters = GetComponentsInChildren<TitlePlayersCount>();
            _origin = _titleObj.transform.position;
            _messagesRegistered = true;
            MessengerGlobal<ScrollRecordDetail>.AddListener("UI_MAIN_MENU_SCROLL_PANEL_SHOWED", ScrollDetailShowed);
            MessengerGlobal<ScrollRecordDetail>.AddListener("UI_MAIN_MENU_SCROLL_PANEL_HIDDEN", ScrollDetailHidden);
            MessengerGlobal<string>.AddListener("PRODUCT_PURCHASED", PurchaseSuccesful);
            MessengerGlobal<string>.AddListener("PRODUCT_PURCHASE_CANCELLED", PurchaseCancelled);
            MessengerGlobal<string>.AddListener("PRODUCT_PURCHASE_FAILED", PurchaseFailed);
            MessengerGlobal<List<StoreKitProduct>>.AddListener("APPSTOREKIT_MESSAGE_PRODUCT_LIST_RECIEVED", InApProductListRecieved);
            MessengerGlobal<int>.AddListener("APPSTOREKIT_MESSAGE_RESTORE_FINISHED", InAppRestoreFinished);
        }

        void OnDestroy()
        {
            if (_messagesRegistered)
            {
                MessengerGlobal<ScrollRecordDetail>.RemoveListener("UI_MAIN_MENU_SCROLL_PANEL_SHOWED", ScrollDetailShowed);
                MessengerGlobal<ScrollRecordDetail>.RemoveListener("UI_MAIN_MENU_SCROLL_PANEL_HIDDEN", ScrollDetailHidden);
                MessengerGlobal<string>.RemoveListener("PRODUCT_PURCHASED", PurchaseSuccesful);
                MessengerGlobal<string>.RemoveListener("PRODUCT_PURCHASE_CANCELLED", PurchaseCancelled);
                MessengerGlobal<string>.RemoveListener("PRODUCT_PURCHASE_FAILED", PurchaseFailed);
                MessengerGlobal<List<StoreKitProduct>>.RemoveListener("APPSTOREKIT_MESSAGE_PRODUCT_LIST_RECIEVED", InApProductListRecieved);
                MessengerGlobal<int>.RemoveListener("APPSTOREKIT_MESSAGE_RESTORE_FINISHED", InAppRestoreFinished);
                _messagesRegistered = false;
            }            
        }

        void InAppRestoreFinished(int value)
        {
            // A restore may unlock products, so the page refresh is forced to recheck the chain
            // and buy button.
            UpdateTitleGraphicsVisibility(true);
        }

        bool InAppPurchasesAvailabilityTest()
        {
            // A null list and an empty list get the same message, sent to message panels with
            // handler id 0.
            if (valdetix.Sys.Singleton<AppStoreKit>.Instance.Products == null)
            {
                var msg = "Purchases not available. Check Your internet connection. (" + valdetix.Sys.Singleton<AppStoreKit>.Instance.ProductListRequestFailedMsg + ")";
                MessengerGlobal<string, string, int>.Broadcast("SHOW_MESSAGE_PANEL", string.Empty, msg, 0);
                return false;
            }
            if (valdetix.Sys.Singleton<AppStoreKit>.Instance.Products.Count == 0)
            {
                var msg = "Purchases not available. Check Your internet connection. (" + valdetix.Sys.Singleton<AppStoreKit>.Instance.ProductListRequestFailedMsg + ")";
                MessengerGlobal<string, string, int>.Broadcast("SHOW_MESSAGE_PANEL", string.Empty, msg, 0);
                return false;
            }
            return true;
        }

        void ScrollDetailShowed(ScrollRecordDetail scrollRecord)
        {
            _scrollDetailShowed = true;
        }

        void ScrollDetailHidden(ScrollRecordDetail scrollRecord)
        {
            _scrollDetailShowed = false;
        }

        void Update()
        {          
            var destProgress = _scrollRectSnap.HalfProgress();

            // Once progress has settled on the target and no detail is open, the frame does
            // nothing; while a detail is open, the target becomes 1 so the title slides fully out.
            if (Mathf.Approximately(_actualProgress, destProgress) && !_scrollDetailShowed) return;
            if (_scrollDetailShowed) destProgress = 1f;
            // Exponential easing with fraction _progressLerpTimeFactor times deltaTime: with
            // factor 8 at 60 fps that is about 0.133, so from 0 toward 1 progress goes 0.133,
            // 0.248, 0.348 and onward until Mathf.Approximately treats it as equal.
            _actualProgress = Mathf.Lerp(_actualProgress, destProgress, _progressLerpTimeFactor * Time.deltaTime);
            UpdateTitleGraphicsPosition(_actualProgress);
            // Runs only on frames when progress moves, and changes anything only if the page index
            // differs from the last refresh.
            UpdateTitleGraphicsVisibility(false);
        }

        void UpdateTitleGraphicsPosition(float progress)
        {
            // Only y moves: it rises by progress times the distance between the show and hide
            // markers, so with a distance of 300 a progress of 0.5 lifts it by 150.
            _titleObj.transform.position = new Vector3(_origin.x, _origin.y + progress * Vector3.Distance(_showTrans.position, _hideTrans.position), _origin.z);

            for (var i = 0; i < _titlePlayersCounters.Length; i++)
            {
                _titlePlayersCounters[i].UpdateProgress(progress);
            }
            // The chain moves up by progress times the canvas height, so at progress 1 it is
            // shifted a full canvas height.
            _chainRectTransform.anchoredPosition = new Vector2(_chainOriginTransform.x, _chainOriginTransform.y + progress * _uiCanvas.GetComponent<RectTransform>().sizeDelta.y);
            _buyButtonObj.transform.position = _buyBuyttonLocatorObj.transform.position;
        }

        void UpdateTitleGraphicsVisibility(bool forced)
        {
            ScrollRecord scrollRecord = null;
            var index = _scrollRectSnap.ActualPageIndex(ref scrollRecord);
            // Forced calls refresh even on the same page: after the product list arrives, after a
            // restore and after a purchase.
            if (_actualPageIndex != index || forced)
            {
                // The chain shows only for products that are not "FREE" and not purchased; the buy
                // button copies activeInHierarchy, so it also hides whenever a parent of the chain
                // is inactive.
                _chainRectTransform.gameObject.SetActive(scrollRecord.InAppProductId != "FREE" && !valdetix.Sys.Singleton<AppStoreKit>.Instance.IsInAppProductPurchased(scrollRecord.InAppProductId));
                _buyButtonObj.SetActive(_chainRectTransform.gameObject.activeInHierarchy);
                _buyButtonObj.transform.position = _buyBuyttonLocatorObj.transform.position;

                // Children of both containers are matched to pages by order: only the child whose
                // index equals the page index stays active.
                for (var i = 0; i < _backgroundsContainer.transform.childCount; i++)
                {
                    _backgroundsContainer.transform.GetChild(i).gameObject.SetActive(index == i);
                }

                for (var i = 0; i < _titlesContainer.transform.childCount; i++)
                {
                    _titlesContainer.transform.GetChild(i).gameObject.SetActive(index == i);
                }

                _actualPageIndex = index;

                var productId = scrollRecord.InAppProductId;

                var priceKnown = true;
                // The price comes from the store product with the same identifier; a missing list
                // or no matching product leaves "connecting..." until a forced refresh, for
                // example when the list arrives.
                if (valdetix.Sys.Singleton<AppStoreKit>.Instance.Products != null)
                {
                    var inAppProduct = valdetix.Sys.Singleton<AppStoreKit>.Instance.Products.Find(x => x.productIdentifier == productId);                    
                    if (inAppProduct == null) 
                    {
                        priceKnown = false;
                    }
                    else
                    {
                        _priceText.text = inAppProduct.formattedPrice;
                    }
                }
                else 
                {
                    priceKnown = false;
                }
                if (!priceKnown) 
                {
                    _priceText.text = "connecting...";
                }
                
                MessengerGlobal<ScrollRecord>.Broadcast("UI_TITLE_GRAPHICS_UPDATED", scrollRecord);
            }
        }

        void InApProductListRecieved(List<StoreKitProduct> products)
        {
            // The product list brings the formatted prices, so the current page is redrawn at
            // once.
            UpdateTitleGraphicsVisibility(true);
        }

        /// <summary>
        /// The three result handlers ignore productId, so any result message ends the wait of the
        /// running purchase.
        /// </summary>
        void PurchaseSuccesful(string productId)
        {
            _purchaseConnectionInProgress = false;
            _purchaseFailed = false;
        }

        void PurchaseCancelled(string productId)
        {
            _purchaseConnectionInProgress = false;
            _purchaseFailed = true;
        }

        void PurchaseFailed(string productId)
        {
            _purchaseConnectionInProgress = false;
            _purchaseFailed = true;
            MessengerGlobal<string, string, int>.Broadcast("SHOW_MESSAGE_PANEL", "FAILED", "Unable to purchase product at this time.", 0);
        }

        IEnumerator PurchaseProductCoroutine(string inAppProductId)
        {
            _purchaseProductInProgres = true;
            // The break button stays active from the purchase request until the coroutine
            // finishes, whichever way it ends.
            _abstractPurchasingBreakButtonObj.SetActive(true);
            Debug.Log("==== PURCHASING: " + inAppProductId);
            valdetix.Sys.Singleton<AppStoreKit>.Instance.PurchaseInAppProduct(inAppProductId, false);
            _purchaseConnectionInProgress = true;

            while (_purchaseConnectionInProgress)
            {
                yield return null;
            }

            // A cancel or failure ends here: no unlock animation, and the guard and break button
            // are reset.
            if (_purchaseFailed)
            {
                _abstractPurchasingBreakButtonObj.SetActive(false);
                _purchaseProductInProgres = false;
                yield break;
            }
                        
            // The break button image is made fully transparent while the unlock animation plays,
            // and its own colour is put back afterwards, so the object stays active but unseen.
            var abstractButtonImage = _abstractPurchasingBreakButtonObj.GetComponent<Image>();
            var colorTmp = abstractButtonImage.color;
            abstractButtonImage.color = new Color(0f, 0f, 0f, 0f);

            _lockChainCtrl.StartUnlockAnimation();
            while (_lockChainCtrl.InProgress)
            {
                yield return null;
            }

            abstractButtonImage.color = colorTmp;
                        
            // The forced refresh comes after the animation, so the chain and buy button disappear
            // only once it has finished, if the store now reports the product purchased.
            UpdateTitleGraphicsVisibility(true);
            _abstractPurchasingBreakButtonObj.SetActive(false);        
            _purchaseProductInProgres = false;
            
            PlayerPrefs.Save();
        }
    }
}
