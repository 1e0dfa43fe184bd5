/*
 * Customization panel that hides itself in Start, plays animator feedback for coin messages, and
 * on each later show and hide broadcasts where it was opened from. When it is shown while the
 * result canvas and background are both active, it hides them and restores them when it is hidden.
 * The first OnEnable and OnDisable, which happen around Start's own SetActive(false), are skipped
 * through _disabledOnStart.
 */
using valdetix;
using valdetix.Sys;
using UnityEngine;
using UnityEngine.UI;
using Common;

namespace UI.CharacterCustomization 
{
    public class Customization : MonoBehaviourExtend
    {
        [SerializeField]
        private CoinsCounter _coinsCounter = null;

        [SerializeField]
        private GameObject _resultCanvas = null; // for HandleBackFromResult used when opened from result view
        [SerializeField]
        private GameObject _resultBg = null;

        [SerializeField]
        private Animator _animator = null;

        public enum OpenFrom
        {
            RESULT,
            PAUSE,
            MAIN_MENU,
        }

        /// <summary>
        /// Sent as an int: RESULT 0, PAUSE 1, MAIN_MENU 2. OnEnable sets only RESULT, and OnDisable
        /// resets it to PAUSE.
        /// </summary>
        private OpenFrom _oppenedFrom = OpenFrom.PAUSE;

        private Button _button;

        private bool _fromResult = false;

        private bool _messagesRegistered;

        private bool _disabledOnStart = true;

        void Start() 
        {
            // Deactivating here triggers the OnDisable that clears _disabledOnStart, so later
            // shows run OnEnable in full.
            gameObject.SetActive(false);

            MessengerGlobal<int>.AddListener( "UI_NEED_COINS", NeedCoins );
            MessengerGlobal<int>.AddListener( "UI_REMOVE_COINS", RemoveCoins );
            _messagesRegistered = true;
        }
        
        public void Show()
        {
            this.gameObject.SetActive( true );
        }

        public void Hide()
        {
            this.gameObject.SetActive( false );
        }

        private void NeedCoins( int value ) 
        {
            // The coin amount is ignored; only the trigger fires.
            _animator.SetTrigger( "NeedCoins" );
        }

        // called after buying/unlocking item with coins event
        private void RemoveCoins( int value ) 
        {
            _animator.SetTrigger( "PurchasedForCoins" );
        }

        private void OnDestroy()
        {
            if( _messagesRegistered )
            {
                MessengerGlobal<int>.RemoveListener( "UI_NEED_COINS", NeedCoins );
                MessengerGlobal<int>.RemoveListener( "UI_REMOVE_COINS", RemoveCoins );
            }
        }
        
        void OnEnable() 
        {
            if( _disabledOnStart )
            {
                return;
            }

            // The origin counts as RESULT only when both result objects are assigned and active in
            // the hierarchy at the moment of showing.
            if( _resultCanvas != null && _resultBg != null && _resultBg.activeInHierarchy && _resultCanvas.activeInHierarchy )
            {
                _oppenedFrom = OpenFrom.RESULT;
                _fromResult = true;
                _resultBg.SetActive( false ); // to hide the animation when results is going up to steel appear
                _resultCanvas.SetActive( false );
            }

            _coinsCounter.SetValue( AppStoreKit.Instance.GetActualCoinsCount(), true ); 

            MessengerGlobal<int>.Broadcast( "UI_CHARACTER_CUSTOMIZATION_SHOWED", (int)_oppenedFrom );
        }

        void OnDisable() 
        {
            if( _disabledOnStart )
            {
                _disabledOnStart = false;
                return;
            }

            // The result UI is restored only if this show hid it.
            if( _resultCanvas != null && _resultBg != null && _fromResult )
            {
                _resultBg.SetActive( true );
                _resultCanvas.SetActive( true );
            }

            MessengerGlobal<int>.Broadcast( "UI_CHARACTER_CUSTOMIZATION_HIDDEN", (int)_oppenedFrom );
            _oppenedFrom = OpenFrom.PAUSE;
            _fromResult = false;
        }
    }
}
