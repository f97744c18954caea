/*
 * On pointer enter, looks up the cursor for CursorType in CursorDB and, if the priority cursor
 * singleton exists, switches it into override mode with that cursor.
 */
using TalGameCommon.Data;
using UnityEngine;
using UnityEngine.EventSystems;

public class UnityUIHoverCursor : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

    public InteractionDb CursorDB;

    public InteractionType CursorType;

    public void OnPointerEnter(PointerEventData eventData)
    {
        string cursor = CursorDB.FindEntry(CursorType).Cursor;

        if (SetMouseCursorPrio.Instance != null)
        {
            SetMouseCursorPrio.Instance.SetOverrideCursor(cursor);
            SetMouseCursorPrio.Instance.SetOverrideMode(true);
        }
    }

    /// <summary>
    /// Nothing is undone here, so the override cursor stays until other code changes it.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
    }
}
