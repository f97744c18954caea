/*
 * Resolves the item container id for a UI object: its enclosing UnityUIWindow's UUID, replaced by
 * the nearest enclosing UnityUIItemContainer's ItemContainerId, else 0.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;

public static class UnityUIItemContainerHelper {
    public static int FindItemContainerIdFromHere(GameObject start) {
        if (start == null) return 0;
        UnityUIWindow window = start.GetComponentInParent<UnityUIWindow>();
        int itemContainerId = window != null ? window.UUID : 0;
        UnityUIItemContainer container = start.GetComponentInParent<UnityUIItemContainer>();
        if (container != null)
            itemContainerId = container.ItemContainerId;
        return itemContainerId;
    }
}
