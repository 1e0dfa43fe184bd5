/*
 * Keeps a selected state and an optional highlight object for a scene object, and updates them
 * from touch calls. In TOUCH_BEGAN_REACTION, each touch begin toggles selection at once. In
 * TOUCH_ENDED_REACTION, the object highlights on begin and follows whether the finger is still
 * over it during moves. On release it then selects or deselects according to _freshSelect.
 * Subscribers hear about changes through events, and subclasses through empty virtual methods.
 * Select and Deselect change the state from code without the touch events.
 */
using UnityEngine;

namespace valdetix.TouchManager
{
    /// <summary>
    /// Enables different Selection modes
    /// -> TOUCH_ENDED_REACTION etc.
    /// 
    /// Different modes affects when callback OnTouchBegan etc are invoked
    /// (decided in HandledObjectsManager)
    /// 
    /// Highlighting is also provided
    /// </summary>
    public class Selectable : MonoBehaviourExtend
    {

        public delegate void OnSelectedHandler(Selectable selectable);
        public delegate void OnDeselectedHandler(Selectable selectable);
        public delegate void OnDeselectedByCodeHandler(Selectable selectable);
        public delegate void OnHighlightEnabledEvent(Selectable selectable, bool enabled);

        private event OnSelectedHandler OnSelected;
        private event OnDeselectedHandler OnDeselected;
        private event OnDeselectedByCodeHandler OnDeselectedByCode;
        /// <summary>
        /// The Set methods append with +=, so registering a handler twice makes it run twice.
        /// </summary>
        private event OnHighlightEnabledEvent OnHighlightEnabledCallback;

        public enum SelectionMode { TOUCH_BEGAN_REACTION, TOUCH_ENDED_REACTION };

        private bool _highlightEnabled;
        private bool _disabled;
        /// <summary>
        /// Used in TOUCH_ENDED_REACTION: true means the next release selects the object, and false
        /// means it deselects it. A fresh highlight on touch begin sets it; selecting by release or
        /// by code clears it.
        /// </summary>
        private bool _freshSelect = true;

        [SerializeField] private GameObject _highlightObj;
        [SerializeField] private bool _ignoreTouchManager;

        [SerializeField] private SelectionMode _selectionMode = SelectionMode.TOUCH_ENDED_REACTION;

        public bool TouchManagerIgnored { get { return _ignoreTouchManager; } set { _ignoreTouchManager = value; } }


        public void SetOnSelectedHandler(OnSelectedHandler handler)
        {
            OnSelected += handler;
        }
        public void SetOnDeselectedHandler(OnDeselectedHandler handler)
        {
            OnDeselected += handler;
        }
        public void SetOnDeselectedByCodeHandler(OnDeselectedByCodeHandler handler)
        {
            OnDeselectedByCode += handler;
        }
        public void SetOnHighlightEnabledHandler(OnHighlightEnabledEvent handler)
        {
            OnHighlightEnabledCallback += handler;
        }


        public bool IsSelected { get; private set; }

        /// <summary>
        /// Disabled selectable
        /// It prevents touch reactions
        /// Deselects if currently selected
        /// </summary>
        public bool Disabled
        {
            get
            {
                return _disabled;
            }
            set
            {
                _disabled = value;
                // Disabling a selected object clears selection and highlight directly. It raises
                // neither OnDeselected, OnDeselectedByCode nor Deselected().
                if (_disabled && IsSelected)
                {
                    IsSelected = false;
                    HighlightEnabled(IsSelected);
                }
            }
        }


        /// <summary>
        /// Hot to select? use special function so we can check
        /// if not selected already
        /// </summary>
        public void Select()
        {
            if (IsSelected)
            {
                return;
            }
            // Raises neither OnSelected nor Selected(); only the highlight callbacks fire.
            // Clearing _freshSelect means the next release in TOUCH_ENDED_REACTION deselects the
            // object.
            HighlightEnabled(true);
            IsSelected = true;
            _freshSelect = false;
        }

        /// <summary>
        /// Hot to deselect? use special function so we can check
        /// if is selected already
        /// </summary>
        public void Deselect()
        {
            if (!IsSelected)
            {
                return;
            }
            HighlightEnabled(false);
            IsSelected = false;
            _freshSelect = false;
            // Code deselection has its own event; OnDeselected and Deselected() are raised only
            // for touch-driven changes.
            if (OnDeselectedByCode != null)
            {
                OnDeselectedByCode(this);
            }
        }


        //----------------------------------------------------------------------
        // VIRTUAL FUNCTIONS
        //----------------------------------------------------------------------

        /// <summary>
        /// Reaction on touch began event
        /// </summary>
        /// <param name="ttouch"></param>
        public virtual void TouchBegan(TTouch ttouch, Transform newObj)
        {

            if (Disabled)
            {
                return;
            }

            switch (_selectionMode)
            {
                case SelectionMode.TOUCH_ENDED_REACTION:
                    // An object that is already highlighted, for example because it is selected,
                    // keeps _freshSelect as it was, so this touch's release deselects it.
                    if (newObj == this.transform && !_highlightEnabled)
                    {
                        HighlightEnabled(true);
                        _freshSelect = true;
                    }
                    break;

                case SelectionMode.TOUCH_BEGAN_REACTION:
                    if (!IsSelected)
                    {
                        // Events and Selected() run before IsSelected changes, so handlers still
                        // read the old state.
                        if (OnSelected != null)
                        {
                            OnSelected(this);
                        }
                        Selected();
                        IsSelected = true;
                    }
                    else
                    {
                        if (OnDeselected != null)
                        {
                            OnDeselected(this);
                        }
                        Deselected();
                        IsSelected = false;
                    }
                    // The highlight always ends matching the toggled state.
                    HighlightEnabled(IsSelected);
                    break;
            }

            OnTouchBegan(ttouch);
        }


        /// <summary>
        /// Reaction on touch moved event
        /// </summary>
        /// <param name="ttouch"></param>
        public virtual void TouchMoved(TTouch ttouch, Transform newObj)
        {

            if (Disabled)
            {
                return;
            }

            switch (_selectionMode)
            {
                case SelectionMode.TOUCH_ENDED_REACTION:
                    // IsSelected follows the finger here: true while the ray hits this object and
                    // false once it leaves, and the highlight matches.
                    IsSelected = newObj == this.transform;
                    // Coming back onto an object whose highlight had been turned off while not
                    // fresh arms it again, so the release will select it.
                    if (!_highlightEnabled && !_freshSelect)
                    {
                        _freshSelect = true;
                    }
                    HighlightEnabled(IsSelected);
                    break;
            }

            OnTouchMoved(ttouch, newObj);
        }


        /// <summary>
        /// Reaction on touch ended event
        /// </summary>
        /// <param name="ttouch"></param>
        public virtual void TouchEnded(TTouch ttouch)
        {

            if (Disabled)
            {
                return;
            }

            switch (_selectionMode)
            {
                case SelectionMode.TOUCH_ENDED_REACTION:
                    // Worked case: a tap on an unselected object sets _freshSelect on begin, so
                    // the release selects it and clears the flag. A second tap finds it
                    // highlighted and leaves the flag false, so that release deselects it.
                    if (_freshSelect)
                    {
                        if (OnSelected != null)
                        {
                            OnSelected(this);
                        }
                        Selected();
                        IsSelected = true;
                        _freshSelect = false;
                    }
                    else
                    {
                        if (IsSelected)
                        {
                            if (OnDeselected != null)
                            {
                                OnDeselected(this);
                            }
                            Deselected();
                        }
                        // Reached also when nothing was selected, so OnDeselected fires only for
                        // an actual change.
                        IsSelected = false;
                    }
                    break;
            }

            // Runs in both modes, so the highlight always ends matching IsSelected.
            HighlightEnabled(IsSelected);

            OnTouchEnded(ttouch);
        }


        /// <summary>
        /// Reaction on touch canceled event
        /// </summary>
        /// <param name="ttouch"></param>
        public virtual void TouchCanceled(TTouch ttouch)
        {
            // Cancel does not check Disabled. It resets the object to unselected and fresh without
            // raising selection events.
            IsSelected = false;
            _freshSelect = true;
            HighlightEnabled(false);

            OnTouchCanceled(ttouch);
        }


        //----------------------------------------------------------------------
        // PROTECTED FUNCTIONS
        //----------------------------------------------------------------------


        /// <summary>
        /// Override to react on touch began,
        /// base functionality stays enabled
        /// </summary>
        /// <param name="ttouch">Touch</param>
        protected virtual void OnTouchBegan(TTouch ttouch)
        {

        }

        /// <summary>
        /// Override to react on touch ended,
        /// base functionality stays enabled
        /// </summary>
        /// <param name="ttouch">Touch</param>
        protected virtual void OnTouchEnded(TTouch ttouch)
        {
        }

        /// <summary>
        /// Override to react on touch moved,
        /// base functionality stays enabled
        /// </summary>
        /// <param name="ttouch">Touch</param>
        protected virtual void OnTouchMoved(TTouch ttouch, Transform newObj)
        {

        }

        protected virtual void OnTouchCanceled(TTouch ttouch)
        {
        }


        protected virtual void Selected()
        {
        }

        protected virtual void Deselected()
        {
        }



        protected virtual void OnHighlightEnabled(bool enabled)
        {
        }



        //----------------------------------------------------------------------
        // PRIVATE FUNCTIONS
        //----------------------------------------------------------------------

        protected virtual void Start()
        {
            // Starts unselected with the highlight object hidden, whatever state it was saved in.
            IsSelected = false;
            if (_highlightObj != null && _highlightObj.activeInHierarchy)
            {
                _highlightObj.SetActive(false);
            }
        }

        /// <summary>
        /// Order: the flag, the highlight object, the subclass hook, then subscribers, so each
        /// later step sees the new state.
        /// </summary>
        private void HighlightEnabled(bool enabled)
        {
            _highlightEnabled = enabled;
            if (_highlightObj != null)
            {
                _highlightObj.SetActive(enabled);
            }
            OnHighlightEnabled(enabled);
            if (OnHighlightEnabledCallback != null)
            {
                OnHighlightEnabledCallback(this, enabled);
            }
        }
    }

}
