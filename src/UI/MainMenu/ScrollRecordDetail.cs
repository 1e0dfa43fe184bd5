/*
 * Moves a record's detail view between its owner's DetailContainer and a shared display panel.
 * Showing reparents it into the panel, turns the content on, hides the scroll dots and fires the
 * panel's Show trigger. Hiding reparents it back and fires Hide; 0.2 seconds later it restores the
 * dots and switches the content off. The UI_MAIN_MENU_SCROLL_PANEL_SHOWED and
 * UI_MAIN_MENU_SCROLL_PANEL_HIDDEN broadcasts carry this instance, and TitleCtrl tracks them to
 * know whether a detail is open.
 */
using UnityEngine;

namespace UI.MainMenu
{
    public class ScrollRecordDetail : valdetix.MonoBehaviourExtend
    {
        [SerializeField]
        private ScrollRecord _owner;
        [SerializeField]
        private GameObject _displayPanel;
        [SerializeField]
        private RectTransform _contentTransform;
        [SerializeField]
        private MainMenu _mainMenuScript;

        private Animator _displayPanelAnimator;

        private RectTransform _rectTransform;

        private GameObject _scrollDots;

        /// <summary>
        /// True from Show until Hide; LoadLevelStarted uses it to skip hiding a detail that is not
        /// open.
        /// </summary>
        private bool _showed;    

        public void Show()
        {
            _showed = true;
            // A hide still waiting for its animation is stopped, so it cannot report the panel
            // hidden or switch the content off after this show.
            StopAllCoroutines();
            StartForkCoroutine(ShowCoroutine());
        }

        public void Hide()        
        {
            _showed = false;            
            StartForkCoroutine(HideCorotine());
        }

        public void ProcessBackButton()
        {
            Hide();
            valdetix.GameCtrl.Push(new Actions.StartSfx("Button_Click"));
        }

        void Awake()
        {
            _displayPanelAnimator = GetComponent<Animator>();
            if (_displayPanel == null)
            {
                // Without an inspector value the panel is looked up by full hierarchy path;
                // GameObject.Find returns null if that path does not exist or is inactive.
                _displayPanel = GameObject.Find("UI/Canvas/MainMenuPanel/RecordDetailPanel/RecordDetailContainer");
            }
            _scrollDots = GameObject.Find("UI/Canvas/MainMenuPanel/ScrollDots");
        }

        void Start()
        {
            MessengerGlobal<int>.AddListener("UI_MAIN_MENU_HIDE_RECORD_DETAIL", LoadLevelStarted);
            // Calling Hide at start parks every detail in its owner's container with its content
            // off.
            Hide();
        }

        void OnDestroy()
        {
            MessengerGlobal<int>.RemoveListener("UI_MAIN_MENU_HIDE_RECORD_DETAIL", LoadLevelStarted);
        }

        void LoadLevelStarted(int value)
        {
            if (_showed)
            {
                Hide();
            }
        }

        System.Collections.IEnumerator ShowCoroutine()
        {
            MessengerGlobal<ScrollRecordDetail>.Broadcast("UI_MAIN_MENU_SCROLL_PANEL_SHOWED", this);
            if (_scrollDots != null)
            {
                _scrollDots.SetActive(false);
            }
            
            // Assigning transform.parent keeps world position and scale, so anchored position and
            // scale are reset right after to sit centred at unit scale in the panel.
            gameObject.transform.parent = _displayPanel.transform;            
            var rectTransform = gameObject.GetComponent<RectTransform>();
            rectTransform.anchoredPosition = Vector2.zero;
            rectTransform.localScale = Vector2.one;
            _contentTransform.gameObject.SetActive(true);
            _displayPanelAnimator.SetTrigger("Show");            
            yield return new WaitForSeconds(0.2f);
        }

        System.Collections.IEnumerator HideCorotine()
        {
            gameObject.transform.parent = _owner.DetailContainer.transform;
            _displayPanelAnimator.SetTrigger("Hide");
            yield return new WaitForSeconds(0.2f);

            // This broadcast comes only after the 0.2 s wait, so listeners still treat the detail
            // as shown while the hide animation plays.
            MessengerGlobal<ScrollRecordDetail>.Broadcast("UI_MAIN_MENU_SCROLL_PANEL_HIDDEN", this);
            
            if (_scrollDots != null)
            {
                _scrollDots.SetActive(true);
            }
            
            _contentTransform.gameObject.SetActive(false);            
        }
    }
}
