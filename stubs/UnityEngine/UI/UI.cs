// Stand-in for the Unity UI (uGUI) components the game uses: Graphic/Image/Text (plain state), Selectable/Button
// (onClick fires when a host calls Button.OnPointerClick or onClick.Invoke) and ScrollRect (content position,
// normalized position, inertia velocity that moves the content and decays each frame). Nothing is drawn.
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        private Color _color = new Color(1f, 1f, 1f, 1f);

        public virtual Color color
        {
            get { return _color; }
            set { _color = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform ?? GetComponent<RectTransform>(); }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        private float _fillAmount = 1f;
        private Sprite _overrideSprite;

        public Sprite sprite { get; set; }

        public Sprite overrideSprite
        {
            get { return _overrideSprite != null ? _overrideSprite : sprite; }
            set { _overrideSprite = value; }
        }

        public float fillAmount
        {
            get { return _fillAmount; }
            set { _fillAmount = value < 0f ? 0f : value > 1f ? 1f : value; }
        }
    }

    public class Text : MaskableGraphic
    {
        private string _text = "";

        public virtual string text
        {
            get { return _text; }
            set { _text = value ?? ""; }
        }
    }

    public class Selectable : UIBehaviour
    {
        private bool _interactable = true;

        public bool interactable
        {
            get { return _interactable; }
            set { _interactable = value; }
        }

        /// <summary>
        /// Checks only the flag and the enabled state. Unity also turns interaction off when a
        /// parent CanvasGroup disallows it.
        /// </summary>
        public bool IsInteractable()
        {
            return _interactable && enabled;
        }
    }

    public class Button : Selectable
    {
        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return _onClick; }
            set { _onClick = value; }
        }

        // A click as the event system delivers it: only on an active, enabled and interactable button.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // The event data is ignored here. Unity's button also returns early unless the click
            // came from the left pointer button.
            if (gameObject.activeInHierarchy && IsInteractable())
            {
                _onClick.Invoke();
            }
        }
    }

    public class ScrollRect : UIBehaviour, IEngineTick
    {
        private Vector2 _velocity;

        public ScrollRect()
        {
            horizontal = true;
            vertical = true;
            inertia = true;
            decelerationRate = 0.135f;
        }

        public RectTransform content { get; set; }

        public bool horizontal { get; set; }

        public bool vertical { get; set; }

        public bool inertia { get; set; }

        public float decelerationRate { get; set; }

        // Pixels per second; with inertia the content moves by it each frame while it decays.
        public Vector2 velocity
        {
            get { return _velocity; }
            set { _velocity = value; }
        }

        // 0 = content at its left edge, 1 = its right edge shown, from content.anchoredPosition and the sizeDeltas.
        public float horizontalNormalizedPosition
        {
            get { return GetNormalized(0); }
            set { SetNormalized(0, value); }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalized(1); }
            set { SetNormalized(1, value); }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                SetNormalized(0, value.x);
                SetNormalized(1, value.y);
            }
        }

        public void StopMovement()
        {
            _velocity = new Vector2(0f, 0f);
        }

        /// <summary>
        /// Sizes come only from the sizeDelta of the content and the view. That is the rect size
        /// only when a rect's anchors meet, while Unity measures the actual rects and the content's
        /// bounds.
        /// </summary>
        private float Range(int axis)
        {
            RectTransform view = transform as RectTransform ?? GetComponent<RectTransform>();
            float contentSize = axis == 0 ? content.sizeDelta.x : content.sizeDelta.y;
            float viewSize = view == null ? 0f : axis == 0 ? view.sizeDelta.x : view.sizeDelta.y;
            return contentSize - viewSize;
        }

        private float GetNormalized(int axis)
        {
            if (content == null)
            {
                return 0f;
            }
            float range = Range(axis);
            if (range <= 0f)
            {
                return 0f;
            }
            Vector2 p = content.anchoredPosition;
            return axis == 0 ? -p.x / range : -p.y / range;
        }

        private void SetNormalized(int axis, float value)
        {
            if (content == null)
            {
                return;
            }
            float range = Range(axis);
            Vector2 p = content.anchoredPosition;
            float offset = range > 0f ? -value * range : 0f;
            content.anchoredPosition = axis == 0 ? new Vector2(offset, p.y) : new Vector2(p.x, offset);
        }

        /// <summary>
        /// The content moves without limits or pull-back at the edges. Unity's ScrollRect, with its
        /// default elastic movement, springs content back inside the view.
        /// </summary>
        void IEngineTick.EngineTick(float deltaTime)
        {
            if (_velocity.x == 0f && _velocity.y == 0f)
            {
                return;
            }
            if (!inertia)
            {
                _velocity = new Vector2(0f, 0f);
                return;
            }
            if (content != null)
            {
                Vector2 p = content.anchoredPosition;
                content.anchoredPosition = new Vector2(p.x + (horizontal ? _velocity.x * deltaTime : 0f),
                    p.y + (vertical ? _velocity.y * deltaTime : 0f));
            }
            float factor = System.MathF.Pow(decelerationRate, deltaTime);
            _velocity = new Vector2(_velocity.x * factor, _velocity.y * factor);
            // Both axes stop together, and only once both fall below one pixel per second. A
            // velocity of (0.5, 100) keeps its x until y also drops below 1, while Unity zeroes
            // each axis on its own.
            if (System.MathF.Abs(_velocity.x) < 1f && System.MathF.Abs(_velocity.y) < 1f)
            {
                _velocity = new Vector2(0f, 0f);
            }
        }
    }
}
