/*
 * Callbacks an observer receives as an item container's contents, capacity and owner change, plus
 * the id of the watched container and a debug text dump.
 */
using System.Collections.Generic;
using TalGameCommon.Data.Item;

/// <summary>
/// Callback interface for an observer of an UIModelItemContainer
/// </summary>
public interface IUIModelItemContainerListener
{
    void AddItems(IEnumerable<Item> itemsToAdd);

    void AddItem(Item item);

    void RemoveItem(int itemId);

    void UpdateItem(Item item);
    
    void ClearItems();

    void CloseContainer();
    
    int ItemContainerId { get; set; }

    void SetMaxCapacity(float maxCapacity);

    void SetEntityId(int entityId);

    string DebugInfo();
}
