// Stands in for Unity's UnityEngine.UI.ScrollRect (com.unity.ugui): content moved by drags, scrolls, inertia and normalized positions.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        [System.Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] bool m_Inertia = true;
        [SerializeField] float m_DecelerationRate = 0.135f;
        [SerializeField] float m_ScrollSensitivity = 1f;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        [System.NonSerialized] Vector2 m_Velocity;
        [System.NonSerialized] bool m_Dragging;
        [System.NonSerialized] Vector2 m_PrevPosition;
        [System.NonSerialized] Vector2 m_PrevNormalized;

        /// <summary>Never assigned, it is a new top-stretched "Content" child, as in Unity's default scroll view.</summary>
        public RectTransform content
        {
            get
            {
                if (m_Content == null)
                    m_Content = DefaultChildren.Create(this, "Content", new Vector2(0f, 1f), Vector2.one, new Vector2(0f, 1f), new Vector2(0f, 300f));
                return m_Content;
            }
            set => m_Content = value;
        }

        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }

        public bool vertical { get => m_Vertical; set => m_Vertical = value; }

        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }

        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        /// <summary>Content speed in units per second; it decays after a drag ends.</summary>
        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }

        protected RectTransform viewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        /// <summary>0 with the content's left edge at the view's left edge, 1 with the right edges together.</summary>
        public float horizontalNormalizedPosition
        {
            get => GetNormalizedPosition(0);
            set => SetNormalizedPosition(value, 0);
        }

        /// <summary>0 with the content's bottom at the view's bottom, 1 with the tops together.</summary>
        public float verticalNormalizedPosition
        {
            get => GetNormalizedPosition(1);
            set => SetNormalizedPosition(value, 1);
        }

        public void StopMovement() { m_Velocity = Vector2.zero; }

        /// <summary>The content's and the view's rectangles, both in the view's local space.</summary>
        bool GetBounds(out Rect view, out Rect contentBounds)
        {
            view = default;
            contentBounds = default;
            RectTransform viewTransform = viewRect;
            if (m_Content == null || viewTransform == null) return false;
            view = viewTransform.rect;
            Rect local = m_Content.rect;
            Vector3 a = viewTransform.InverseTransformPoint(m_Content.TransformPoint(new Vector3(local.xMin, local.yMin, 0f)));
            Vector3 b = viewTransform.InverseTransformPoint(m_Content.TransformPoint(new Vector3(local.xMax, local.yMax, 0f)));
            contentBounds = Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
            return true;
        }

        float GetNormalizedPosition(int axis)
        {
            if (!GetBounds(out Rect view, out Rect bounds)) return 0f;
            float viewMin = axis == 0 ? view.xMin : view.yMin;
            float contentMin = axis == 0 ? bounds.xMin : bounds.yMin;
            float hidden = axis == 0 ? bounds.width - view.width : bounds.height - view.height;
            if (hidden <= 0.001f) return viewMin > contentMin + 0.001f ? 1f : 0f;
            return (viewMin - contentMin) / hidden;
        }

        void SetNormalizedPosition(float value, int axis)
        {
            if (!GetBounds(out Rect view, out Rect bounds)) return;
            float viewMin = axis == 0 ? view.xMin : view.yMin;
            float contentMin = axis == 0 ? bounds.xMin : bounds.yMin;
            float hidden = Mathf.Max(0f, axis == 0 ? bounds.width - view.width : bounds.height - view.height);
            float shift = viewMin - value * hidden - contentMin;
            if (Mathf.Abs(shift) < 0.0001f) return;
            Vector2 position = m_Content.anchoredPosition;
            if (axis == 0) position.x += shift;
            else position.y += shift;
            m_Content.anchoredPosition = position;
        }

        /// <summary>Units of the view per screen pixel, from the canvas scale.</summary>
        float PixelToUnits()
        {
            Canvas canvas = GetComponentInParent<Canvas>();
            return canvas != null && canvas.scaleFactor > 0f ? 1f / canvas.scaleFactor : 1f;
        }

        void MoveContent(Vector2 delta)
        {
            if (m_Content == null) return;
            if (!m_Horizontal) delta.x = 0f;
            if (!m_Vertical) delta.y = 0f;
            m_Content.anchoredPosition += delta;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            // Unity's ScrollRect places the content from the pointer's local position against
            // where the drag began. This stub instead adds each event's pixel delta divided by the
            // canvas scale factor, and it has no elastic pull past the ends.
            MoveContent(eventData.delta * PixelToUnits());
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Dragging = false;
        }

        /// <summary>A wheel scroll moves the content; on a one-axis view the other axis's scroll counts for it.</summary>
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive()) return;
            Vector2 delta = data.scrollDelta;
            delta.y *= -1f;
            if (m_Vertical && !m_Horizontal)
            {
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x;
                delta.x = 0f;
            }
            if (m_Horizontal && !m_Vertical)
            {
                if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y;
                delta.y = 0f;
            }
            MoveContent(delta * m_ScrollSensitivity);
            // Unity clamps after a wheel scroll only when movementType is Clamped, and its default
            // is Elastic. This stub has no movement type and always snaps the content back into
            // range.
            ClampToBounds();
        }

        void ClampToBounds()
        {
            if (!GetBounds(out Rect view, out Rect bounds)) return;
            if (m_Horizontal && bounds.width > view.width)
                SetNormalizedPosition(Mathf.Clamp01(GetNormalizedPosition(0)), 0);
            if (m_Vertical && bounds.height > view.height)
                SetNormalizedPosition(Mathf.Clamp01(GetNormalizedPosition(1)), 1);
        }

        /// <summary>Applies inertia, keeps the content inside its range once released, and reports a moved position.</summary>
        protected virtual void LateUpdate()
        {
            if (m_Content == null) return;
            float deltaTime = Time.unscaledDeltaTime;
            if (deltaTime > 0f)
            {
                if (m_Dragging && m_Inertia)
                {
                    Vector2 newVelocity = (m_Content.anchoredPosition - m_PrevPosition) / deltaTime;
                    m_Velocity = Vector2.Lerp(m_Velocity, newVelocity, deltaTime * 10f);
                }
                else if (!m_Dragging)
                {
                    if (m_Inertia && m_Velocity != Vector2.zero)
                    {
                        Vector2 decay = m_Velocity * Mathf.Pow(m_DecelerationRate, deltaTime);
                        m_Velocity = new Vector2(Mathf.Abs(decay.x) < 1f ? 0f : decay.x, Mathf.Abs(decay.y) < 1f ? 0f : decay.y);
                        MoveContent(m_Velocity * deltaTime);
                    }
                    else if (!m_Inertia)
                    {
                        m_Velocity = Vector2.zero;
                    }
                    // Unity's default elastic mode eases overshooting content back over several
                    // frames. Here, once the drag ends, the content is snapped inside its range on
                    // every frame.
                    ClampToBounds();
                }
            }
            Vector2 normalized = normalizedPosition;
            if (m_Content.anchoredPosition != m_PrevPosition || normalized != m_PrevNormalized)
            {
                m_PrevPosition = m_Content.anchoredPosition;
                m_PrevNormalized = normalized;
                m_OnValueChanged.Invoke(normalized);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Content != null)
            {
                m_PrevPosition = m_Content.anchoredPosition;
                m_PrevNormalized = normalizedPosition;
            }
        }

        protected override void OnDisable()
        {
            m_Dragging = false;
            m_Velocity = Vector2.zero;
            base.OnDisable();
        }
    }
}
