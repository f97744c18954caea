// Part of the engine stand-in: the drawn UI elements of UnityEngine.UI — Graphic, MaskableGraphic,
// Image, RawImage, Text — and the Shadow/Outline effects. Nothing is drawn; each keeps the values
// set on it (colour, sprite or texture, fill, text, font) for the code and tests to read back.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        static Material defaultGraphicMaterial;

        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Material m_Material;

        public virtual Color color {
            get { return m_Color; }
            set { m_Color = value; }
        }

        /// <summary>The material set on the element, else the shared default UI material.</summary>
        public virtual Material material {
            get {
                if (m_Material != null) {
                    return m_Material;
                }
                if (defaultGraphicMaterial == null) {
                    defaultGraphicMaterial = new Material(Shader.Find("UI/Default"));
                }
                return defaultGraphicMaterial;
            }
            set { m_Material = value; }
        }

        /// <summary>The element's RectTransform; a plain Transform is made a RectTransform, as every UI element has one.</summary>
        public RectTransform rectTransform {
            get {
                var rect = transform as RectTransform;
                if (rect == null && gameObject != null) {
                    rect = gameObject.AddComponent<RectTransform>();
                }
                return rect;
            }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3
        }

        public enum FillMethod
        {
            Horizontal = 0,
            Vertical = 1,
            Radial90 = 2,
            Radial180 = 3,
            Radial360 = 4
        }

        [SerializeField] Sprite m_Sprite;
        [SerializeField] Type m_Type = Type.Simple;
        [SerializeField] FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public Type type {
            get { return m_Type; }
            set { m_Type = value; }
        }

        public FillMethod fillMethod {
            get { return m_FillMethod; }
            set { m_FillMethod = value; }
        }

        /// <summary>Kept between 0 and 1, as the engine does.</summary>
        public float fillAmount {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture {
            get { return m_Texture; }
            set { m_Texture = value; }
        }

        public Rect uvRect {
            get { return m_UVRect; }
            set { m_UVRect = value; }
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;

        /// <summary>Never null: setting null keeps an empty string, as the engine does.</summary>
        public virtual string text {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public Font font {
            get { return m_Font; }
            set { m_Font = value; }
        }

        public int fontSize {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        public TextAnchor alignment {
            get { return m_Alignment; }
            set { m_Alignment = value; }
        }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
    }

    public class Shadow : BaseMeshEffect
    {
        [SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] Vector2 m_EffectDistance = new Vector2(1f, -1f);

        public Color effectColor {
            get { return m_EffectColor; }
            set { m_EffectColor = value; }
        }

        public Vector2 effectDistance {
            get { return m_EffectDistance; }
            set { m_EffectDistance = value; }
        }
    }

    public class Outline : Shadow
    {
    }
}
