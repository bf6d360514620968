// Stands in for Unity's UnityEngine.UI graphics (com.unity.ugui): Graphic, MaskableGraphic, Image, RawImage, Text; data only, nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        public virtual Color color { get => m_Color; set => m_Color = value; }

        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }

        /// <summary>
        /// A null material stays null here, whereas Unity's getter returns the default UI material.
        /// </summary>
        public virtual Material material { get => m_Material; set => m_Material = value; }

        /// <summary>
        /// Null here, whereas Unity's base Graphic returns a white texture.
        /// </summary>
        public virtual Texture mainTexture => null;

        public RectTransform rectTransform => transform as RectTransform ?? GetComponent<RectTransform>();

        /// <summary>The nearest Canvas at or above this object.</summary>
        public Canvas canvas => GetComponentInParent<Canvas>();

        public virtual void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic, ILayoutElement
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Sprite m_OverrideSprite;
        [SerializeField] bool m_PreserveAspect;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }

        /// <summary>Shown instead of sprite while set.</summary>
        public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; set => m_OverrideSprite = value; }

        public bool preserveAspect { get => m_PreserveAspect; set => m_PreserveAspect = value; }

        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }

        public override Texture mainTexture => overrideSprite != null ? overrideSprite.texture : null;

        /// <summary>Sizes the rectangle to the sprite's pixel size.</summary>
        public override void SetNativeSize()
        {
            Sprite s = overrideSprite;
            RectTransform rt = rectTransform;
            if (s == null || rt == null) return;
            // The sprite's pixel size is used as it is. Unity divides it by the ratio of the
            // sprite's pixels per unit to the canvas's reference pixels per unit.
            rt.sizeDelta = new Vector2(s.rect.width, s.rect.height);
        }

        public virtual float minWidth => 0f;
        public virtual float preferredWidth => overrideSprite != null ? overrideSprite.rect.width : 0f;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float preferredHeight => overrideSprite != null ? overrideSprite.rect.height : 0f;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture { get => m_Texture; set => m_Texture = value; }

        public Rect uvRect { get => m_UVRect; set => m_UVRect = value; }

        public override Texture mainTexture => m_Texture;

        /// <summary>Sizes the rectangle to the shown part of the texture.</summary>
        public override void SetNativeSize()
        {
            RectTransform rt = rectTransform;
            if (m_Texture == null || rt == null) return;
            // Unity rounds these sizes to whole pixels and first sets anchorMax to anchorMin; this
            // stub does neither.
            rt.sizeDelta = new Vector2(m_Texture.width * m_UVRect.width, m_Texture.height * m_UVRect.height);
        }
    }

    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] string m_Text = "";
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] FontStyle m_FontStyle = FontStyle.Normal;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] bool m_RichText = true;
        [SerializeField] HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
        [SerializeField] VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }

        public Font font { get => m_Font; set => m_Font = value; }

        public int fontSize { get => m_FontSize; set => m_FontSize = value; }

        public FontStyle fontStyle { get => m_FontStyle; set => m_FontStyle = value; }

        public TextAnchor alignment { get => m_Alignment; set => m_Alignment = value; }

        public bool supportRichText { get => m_RichText; set => m_RichText = value; }

        public HorizontalWrapMode horizontalOverflow { get => m_HorizontalOverflow; set => m_HorizontalOverflow = value; }

        public VerticalWrapMode verticalOverflow { get => m_VerticalOverflow; set => m_VerticalOverflow = value; }

        public virtual float minWidth => 0f;
        /// <summary>
        /// Only the text, the size and the rich-text flag reach the measure. Font and fontStyle are
        /// not passed, unlike Unity, which lays the text out with the font's glyphs.
        /// </summary>
        public virtual float preferredWidth => TextMeasure.Measure(m_Text, m_FontSize, m_RichText, float.PositiveInfinity).x;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float preferredHeight => TextMeasure.Measure(m_Text, m_FontSize, m_RichText,
            m_HorizontalOverflow == HorizontalWrapMode.Wrap && rectTransform != null ? rectTransform.rect.width : float.PositiveInfinity).y;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;
    }
}
