using UnityEngine;

/// <summary>
/// Cancelled and CancelledNoTarget end a drag without a drop. Denied only describes the current
/// target.
/// </summary>
public enum dfDragDropState
{
    None = 0, // Inactive / not dragging
    Dragging = 1, // Dragging but not over a potential target
    Dropped = 2, // Dropped onto a valid target
    Denied = 3, // Cannot be dropped onto current target
    Cancelled = 4, // Drag & drop cancelled with Escape key
    CancelledNoTarget = 5 // Cancelled because no valid drop target was found at end of drop action
}
