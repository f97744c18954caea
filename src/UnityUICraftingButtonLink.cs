/*
 * Row helper that lets a listed item pick a crafting recipe. When OnRefreshItemList runs, it
 * caches the parent crafting panel and item, turns the row's toggle off inside its parent group
 * and rebinds the button. Click then selects the recipe for that item's definition and marks this
 * row.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UnityUICraftingButtonLink : MonoBehaviour
{
    public Button ButtonSelect;
    public Toggle ToggleSelect;
    
    private UnityUICrafting crafting;
    private UnityUIItem item;

    private void OnRefreshItemList()
    {
        crafting = GetComponentInParent<UnityUICrafting>();
        item = GetComponentInParent<UnityUIItem>();
        
        ToggleSelect.isOn = false;
        ToggleSelect.group = GetComponentInParent<ToggleGroup>();
        
        // Old listeners are removed first so that repeated refreshes do not stack several Click
        // handlers on one button.
        ButtonSelect.onClick.RemoveAllListeners();
        ButtonSelect.onClick.AddListener(Click);
    }

    public void Click()
    {
        if (crafting != null && item != null)
        {
            crafting.SelectRecipieOfItemDefinition(item.Item.DefinitionId);
        }

        // The toggle is turned on even when the crafting panel or item was not found.
        ToggleSelect.isOn = true;
    }
}
