/*
 * Fronts the context menu: ShowAt rebuilds it from a list of label and action pairs and shows it.
 * Any window closing hides it through the "ui.window.close" message.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UnityUIContextMenuManager : UKUnitySingletonManuallyCreated<UnityUIContextMenuManager>
{
    
    public CanvasGroup rayBlocker;
    public UnityUIContextMenu menu;
    
    void Start ()
    {
        UKMessenger.AddListener<UnityUIWindow>("ui.window.close", gameObject, window =>
        {
            if (UnityUIContextMenuManager.Instance != null && UnityUIContextMenuManager.Instance.menu != null)
                UnityUIContextMenuManager.Instance.menu.Hide();
        });
    }
    
    public void Hide()
    {
        menu.Hide();
    }
	
    public void ShowAt(Vector2 mousePos, List<UKTuple<string, UnityAction>> entries)
    {
        // A null or empty list returns early and leaves the menu in its previous state.
        if (entries == null || entries.Count == 0)
            return;
		
        menu.Clear();
		
        foreach(UKTuple<string, UnityAction> entry in entries)
        {
            menu.Add(entry.a, entry.b);
        }
		
        menu.ShowAt(mousePos);
    }
	
    public void ExecuteClick()
    {
        // Stops the blocker from catching clicks before the menu hides.
        rayBlocker.blocksRaycasts = false;
        Hide();
    }
}
