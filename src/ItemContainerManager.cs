/*
 * Keeps client-side models of item containers, keyed by container id, and keeps them in step with
 * the server. UI listeners open and close containers: each call sends a request to the server, and
 * each model counts interest through the listeners attached to it. Network messages registered in
 * Start fill, change or close the models. Every network notification ends by broadcasting
 * "itemContainer.changed" with the container id, so views can refresh from the models. Queries
 * read the map and return copies of item lists or sums over them.
 */
using UnityEngine;
using PrilaRia;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using TalGameCommon.Data.Item;

public class ItemContainerManager : UKUnitySingletonManuallyCreated<ItemContainerManager>
{
    /// the models, mapping itemContainerIds to the container models
    /// items may be taken from here but items may not be changed at all, not even a property value
    [System.NonSerialized]
    [HideInInspector]
    public Dictionary<int, UIModelItemContainer> _modelMap = new Dictionary<int, UIModelItemContainer>();

    /// <summary>
    /// Scans the open containers linearly and returns the id of the first model whose EntityId
    /// matches, in dictionary enumeration order. Returns 0 when none matches.
    /// </summary>
    public int FindItemContainerIdByEntityId(int entityId)
    {
        foreach (KeyValuePair<int, UIModelItemContainer> item in _modelMap)
        {
            if (item.Value.EntityId == entityId)
            {
                return item.Value.ItemContainerId;
            }
        }
        return 0;
    }


    /// <summary>
    /// Lazily pairs each item with its definition. An item whose DefinitionId is unknown gets the
    /// shared "no item" definition from Items.GetDefinitionById, not null.
    /// </summary>
    public IEnumerable<UKTuple<Item, ItemDefinition>> EnumItemsWithDefinitionsOfContainer(int containerId) 
    {
        foreach (Item item in GetItemsOfContainer(containerId)) 
        {
            ItemDefinition def = Items.Instance.GetDefinitionById(item.DefinitionId);
            yield return new UKTuple<Item, ItemDefinition>(item, def);
        }
    }

    /// <summary>
    /// Returned for containers that are not open; it is one shared instance, not a fresh list per
    /// call.
    /// </summary>
    private List<Item> noItemsNullElement = new List<Item>();

    /// 
    /// GetItems returns a copy of the list but reuses the item references.
    /// 
    public List<Item> GetItemsOfContainer(int containerId)
    {
        if (_modelMap.ContainsKey(containerId)) {
            return _modelMap[containerId].ToList();
        } 

        return noItemsNullElement;
    }

    public int GetItemCountOfContainerByDefinitionId(int containerId, string id)
    {
        ItemDefinition itemDef = GlobalBalancing.Instance.ItemDefinitions.FindByReadableId(id);

        // Adds up the Stacks of matching items, so stacks of 3 and 5 with the same definition give
        // 8; a container that is not open gives 0.
        return GetItemsOfContainer(containerId).Sum(item => item.DefinitionId == itemDef.Id ? item.Stacks : 0);
    }

    void Start()
    {
        // Each listener is registered against this gameObject; these handlers are the only path by
        // which server data reaches the models.
        UKMessenger.AddListener<int, ItemContainerSnapshot>("net.OpenItemContainer", gameObject, NotifyOpenContainer);
        UKMessenger.AddListener<int>("net.CloseItemContainer", gameObject, NotifyCloseContainer);
        UKMessenger.AddListener<int, Item>("net.AddItemToItemContainer", gameObject, NotifyAddItemToContainer);
        UKMessenger.AddListener<int, Item>("net.UpdateItemInItemContainer", gameObject, NotifyUpdateItemInContainer);
        UKMessenger.AddListener<int, int>("net.RemoveItemFromItemContainer", gameObject, NotifyRemoveItemFromContainer);
    }

    /// <summary>
    /// Asks the server to open the container only when both the in-game state and the game exist.
    /// It then makes sure a model exists before any snapshot arrives, so NotifyOpenContainer can
    /// fill it. Each call adds one listener.
    /// </summary>
    public void OpenContainer(int itemContainerId, IUIModelItemContainerListener listener)
    {
        if (PrilaRia.InGameState.Instance != null && Game.Instance != null)
        {
            PrilaRia.InGameState.Instance.DeferredSendOpenItemContainer(Game.Instance, itemContainerId);
        }

        if (!_modelMap.ContainsKey(itemContainerId))
        {
            _modelMap[itemContainerId] = new UIModelItemContainer(itemContainerId);
        }

        _modelMap[itemContainerId].AddListener(listener);
    }

    public void CloseContainer(int itemContainerId, IUIModelItemContainerListener listener)
    {
        if (_modelMap.ContainsKey(itemContainerId))
        {
            UIModelItemContainer cont = _modelMap[itemContainerId];
            cont.RemoveListener(listener);
            // The model and the server-side open state are dropped only when the last listener
            // leaves; two windows on one container close it only after both call this.
            if (!cont.HasListeners)
            {
                _modelMap.Remove(itemContainerId);

                if (PrilaRia.InGameState.Instance != null && Game.Instance != null)
                {
                    PrilaRia.InGameState.Instance.DeferredSendCloseItemContainer(Game.Instance, itemContainerId);
                }
            }
        }
    }

    /// <summary>
    /// Handles a close from the server: the model is closed and forgotten whatever listeners are
    /// attached, and the change is broadcast even when no model existed.
    /// </summary>
    public void NotifyCloseContainer(int containerId)
    {
        if (_modelMap.ContainsKey(containerId))
        {
            _modelMap[containerId].Close();
            _modelMap.Remove(containerId);
        }
        UKMessenger.Broadcast("itemContainer.changed", containerId);
    }

    public void NotifyOpenContainer(int containerId, ItemContainerSnapshot containerSnapshot)
    {
        // A snapshot for a container not opened locally still creates a model, which then has no
        // listeners.
        if (!_modelMap.ContainsKey(containerId))
        {
            _modelMap[containerId] = new UIModelItemContainer(containerId);
        }

        UIModelItemContainer container = _modelMap[containerId];
        // Capacity and owning entity are taken from every snapshot, so a repeated open refreshes
        // them.
        container.MaxCapacity = containerSnapshot.MaxCapacityWeight;
        container.EntityId = containerSnapshot.EntityId;

        container.Set(containerSnapshot.Items);

        UKMessenger.Broadcast<int>("itemContainer.changed", containerId);
    }

    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ItemContainerManager));

    /// <summary>
    /// Add, update and remove apply only to open containers. For any other container the change is
    /// dropped with a warning, yet the broadcast still goes out.
    /// </summary>
    public void NotifyAddItemToContainer(int containerId, Item item)
    {
        if (_modelMap.ContainsKey(containerId))
        {
            _modelMap[containerId].Add(item);
        }
        else
        {
            if (log.IsWarnEnabled)
            {
                log.WarnFormat("failed adding {0} to container {1}, not open", item, containerId);
            }
        }
        UKMessenger.Broadcast<int>("itemContainer.changed", containerId);
    }

    public void NotifyUpdateItemInContainer(int containerId, Item item)
    {
        if (_modelMap.ContainsKey(containerId))
        {
            _modelMap[containerId].Update(item);
        }
        else
        {
            if (log.IsWarnEnabled)
            {
                log.WarnFormat("failed adding {0} to container {1}, not open", item, containerId);
            }
        }
        UKMessenger.Broadcast<int>("itemContainer.changed", containerId);
    }

    public void NotifyRemoveItemFromContainer(int containerId, int itemId)
    {
        if (_modelMap.ContainsKey(containerId))
        {
            _modelMap[containerId].Remove(itemId);
        }
        else
        {
            if (log.IsWarnEnabled)
            {
                log.WarnFormat("failed removing {0} from container {1}, not open", itemId, containerId);
            }
        }
        UKMessenger.Broadcast<int>("itemContainer.changed", containerId);
    }
}
