/*
 * Opens the context menu on a right-click over a UI item, using the commands from the sibling
 * UnityUIItem; other mouse buttons are ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(UnityUIItem))]
public class UnityUIContextable : MonoBehaviour, IPointerClickHandler
{
    UnityUIItem item;
	
    void Start()
    {
        item = GetComponent<UnityUIItem>();
    }
	
    public void OnPointerClick(PointerEventData pointer)
    {
        if (pointer.button != PointerEventData.InputButton.Right)
            return;
		
        UKUnitySingletonManuallyCreated<UnityUIContextMenuManager>.Instance.ShowAt(pointer.position, item.GetCommandList());
    }
}
