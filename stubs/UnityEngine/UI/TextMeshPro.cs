// Part of the engine stand-in: the TextMesh Pro package (namespace TMPro) — the UI text
// TextMeshProUGUI on its base TMP_Text, and TMP_InputField. Nothing is laid out: the text keeps what
// is set, and the input field keeps its text and keyboard focus (isFocused) like the UI InputField.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = "";

        public virtual string text {
            get { return m_text; }
            set { m_text = value; }
        }

        public void SetText(string text)
        {
            this.text = text;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable, IPointerClickHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] string m_Text = "";
        bool focused;

        /// <summary>A single line: null becomes "", line breaks, tabs and NULs are dropped.</summary>
        public string text {
            get { return m_Text; }
            set { m_Text = (value ?? "").Replace("\0", "").Replace("\n", "").Replace("\t", ""); }
        }

        public bool isFocused {
            get { return focused; }
        }

        /// <summary>Starts editing: the field takes the keyboard focus (at once; the package waits for the next frame).</summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) {
                return;
            }
            focused = true;
        }

        /// <summary>Ends editing: the field gives up the keyboard focus.</summary>
        public void DeactivateInputField()
        {
            focused = false;
        }

        /// <summary>There is no caret to move.</summary>
        public void MoveTextEnd(bool shift)
        {
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) {
                return;
            }
            ActivateInputField();
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            ActivateInputField();
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
        }
    }
}
