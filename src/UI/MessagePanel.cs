/*
 * Shows a title and message when SHOW_MESSAGE_PANEL arrives with this panel's handler id, so
 * several panels can share the message and each answers only its own id. While shown it
 * deactivates the listed objects, and turns them back on when the hide finishes.
 */
using Actions;
using valdetix;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class MessagePanel : valdetix.MonoBehaviourExtend
    {
        [SerializeField]
        private int _handlerId;

        [SerializeField]
        private Text _titleText;

        [SerializeField]
        private Text _messageText;

        [SerializeField]
        private List<GameObject> _objectsForHide;

        private Animator _animator;

        private bool _messagesRegistered;
        
        public void ProcessCloseButton()
        {
            valdetix.GameCtrl.Push(new StartSfx("Button_Click"));
            Hide();
        }

        public void HideAnimationFinished()        
        {
            // Without an Animator, Hide calls this at once; with one, the panel stays visible
            // after the Hide trigger until something calls this method.
            gameObject.SetActive(false);
            if (_objectsForHide != null)
            {
                for (int i = 0; i < _objectsForHide.Count; i++)
                {
                    _objectsForHide[i].SetActive(true);
                }
            }
        }

        void Show(string title, string message, int handlerId)
        {
            if (_handlerId != handlerId) return;
            gameObject.SetActive(true);
            _titleText.text = title;
            _messageText.text = message;
            if (_animator != null)
            {
                _animator.SetTrigger("Show");
            }

            if (_objectsForHide != null)
            {
                for (int i = 0; i < _objectsForHide.Count; i++)
                {
                    _objectsForHide[i].SetActive(false);
                }
            }
        }

        void Hide()
        {
            if (_animator != null)
            {
                _animator.SetTrigger("Hide");
            }
            else
            {
                HideAnimationFinished();
            }
        }

        void Start()
        {
            _animator = GetComponent<Animator>();
            // The panel deactivates itself right away, but the listener stays registered, so a
            // matching message can still activate it.
            gameObject.SetActive(false);
            MessengerGlobal<string, string, int>.AddListener("SHOW_MESSAGE_PANEL", Show);
            _messagesRegistered = true;
        }

        void OnDestroy()
        {
            // Removes only what Start added; if Start never ran there is nothing to remove.
            if (_messagesRegistered)
            {
                MessengerGlobal<string, string, int>.RemoveListener("SHOW_MESSAGE_PANEL", Show);
            }            
        }
    }
}
