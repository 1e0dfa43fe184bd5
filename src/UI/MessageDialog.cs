/*
 * Shows a coin dialog built from child panels found by name: ScreenPanel, its first child, and
 * inside that NeedCoinsPanel and BuyForCoinsPanel. Each show first hides everything, then turns on
 * the screen panel plus exactly one of the two coin panels. A buy-for-coins show keeps the price
 * and product id, which ConfirmBuyForCoins rebroadcasts as UI_BUY_FOR_COINS_CONFIRMED before
 * closing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class MessageDialog : valdetix.MonoBehaviourExtend
    {
        public enum DialogType
        {
            NEED_COINS,
            BUY_FOR_COINS
        }

        private int _coinsPrice;
        private string _productId;
    
        private GameObject _screenPanel;
        private GameObject _needCoinsPanel;
        private GameObject _buyForCoinsPanel;
        private GameObject _msgPanel;

        void HideAll()
        {
            // The message panel between ScreenPanel and the two coin panels is never toggled;
            // hiding ScreenPanel hides it along with them.
            ScreenPanel().gameObject.SetActive(false);
            NeedCoinsPanel().gameObject.SetActive(false);
            BuyForCoinsPanel().gameObject.SetActive(false);            
        }

        void Start()
        {
            HideAll();
            MessengerGlobal<int>.AddListener("UI_SHOW_DIALOG_NEED_COINS", ShowNeedCoins);
            MessengerGlobal<int, string>.AddListener("UI_SHOW_DIALOG_NEED_COINS", ShowBuyForCoins);
        }

        void OnDestroy()
        {
            MessengerGlobal<int>.RemoveListener("UI_SHOW_DIALOG_NEED_COINS", ShowNeedCoins);
            MessengerGlobal<int, string>.RemoveListener("UI_SHOW_DIALOG_NEED_COINS", ShowBuyForCoins);
        }

        public void ConfirmBuyForCoins()
        {
            // The values sent are whatever the last ShowBuyForCoins stored; before any such call
            // they are 0 and null.
            MessengerGlobal<int, string>.Broadcast("UI_BUY_FOR_COINS_CONFIRMED", _coinsPrice, _productId);
            HideAll();
        }

        void ShowNeedCoins(int value)
        {
            Show(DialogType.NEED_COINS);
        }

        void ShowBuyForCoins(int price, string productId)
        {
            _coinsPrice = price;
            _productId = productId;
            Show(DialogType.BUY_FOR_COINS);
        }

        void Show(DialogType dialogType)
        {
            HideAll();
            ScreenPanel().gameObject.SetActive(true);            
            switch (dialogType)
            {
                case DialogType.BUY_FOR_COINS:
                    BuyForCoinsPanel().gameObject.SetActive(true);                    
                    break;
                case DialogType.NEED_COINS:
                    NeedCoinsPanel().gameObject.SetActive(true);
                    break;
            }
        }

        GameObject ScreenPanel()
        {
            // Each getter finds its object once and caches it; Unity's null check also repeats the
            // lookup if the cached object was destroyed.
            if (_screenPanel == null)
            {
                // Transform.Find returns null for a missing child, so reading gameObject then
                // throws; the name must match a direct child of this object.
                _screenPanel = gameObject.transform.Find("ScreenPanel").gameObject;
            }                        
            return _screenPanel;
        }

        GameObject MsgPanel()
        {
            if (_msgPanel == null)
            {
                // The message panel is taken by position, as the first child of ScreenPanel;
                // GetChild throws if ScreenPanel has none.
                _msgPanel = ScreenPanel().transform.GetChild(0).gameObject;
            }
            return _msgPanel;
        }

        GameObject NeedCoinsPanel()
        {
            if (_needCoinsPanel == null)
            {
                _needCoinsPanel = MsgPanel().transform.Find("NeedCoinsPanel").gameObject;
            }
            return _needCoinsPanel;
        }

        GameObject BuyForCoinsPanel()
        {
            if (_buyForCoinsPanel == null)
            {
                _buyForCoinsPanel = MsgPanel().transform.Find("BuyForCoinsPanel").gameObject;
            }
            return _buyForCoinsPanel;
        }
    }
}
