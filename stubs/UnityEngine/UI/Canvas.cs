// Part of the engine stand-in: the UI's containers — UnityEngine.Canvas and CanvasGroup, and from
// UnityEngine.UI the CanvasScaler, ScrollRect and layout groups. Nothing is laid out or drawn: each
// holds its settings; a CanvasGroup's interactable is honoured by the widgets below it.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public bool overrideSorting { get; set; }

        public int sortingOrder { get; set; }
    }

    /// <summary>Fades and locks a part of the UI: a Selectable below a group whose interactable is off is not interactable.</summary>
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] bool m_BlocksRaycasts = true;

        public float alpha {
            get { return m_Alpha; }
            set { m_Alpha = value; }
        }

        public bool interactable {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public bool blocksRaycasts {
            get { return m_BlocksRaycasts; }
            set { m_BlocksRaycasts = value; }
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] float m_ScaleFactor = 1f;
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800f, 600f);

        /// <summary>The scale of a constant-pixel-size canvas; at least 0.01, as in the engine.</summary>
        public float scaleFactor {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = Mathf.Max(0.01f, value); }
        }

        public Vector2 referenceResolution {
            get { return m_ReferenceResolution; }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] float m_VerticalNormalizedPosition = 1f;

        /// <summary>0 is the bottom, 1 the top; nothing scrolls, the value is kept.</summary>
        public float verticalNormalizedPosition {
            get { return m_VerticalNormalizedPosition; }
            set { m_VerticalNormalizedPosition = value; }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public TextAnchor childAlignment {
            get { return m_ChildAlignment; }
            set { m_ChildAlignment = value; }
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
