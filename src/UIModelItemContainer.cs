/*
 * Holds the items of one container keyed by item Id and mirrors every change to a set of
 * registered listeners. Those listeners build the visible item list. Capacity and entity id
 * changes are pushed to them as well. A listener added later is first reset and filled with the
 * current items, so it starts in sync.
 */
using System.Collections.Generic;
using System.Linq;
using TalGameCommon.Data.Item;

/// <summary>
///     Warpper class for container  
///     It similar ot UIModelItemContainer class, but in fact it store only items itself in dictionary   
///     It deligate item-list generation to different listeners (like UnityUIItemContainer in Assets/Terrarium/UnityUIItemContainer.cs)  
/// </summary>
public class UIModelItemContainer : IEnumerable<Item>
{
    /// <summary>
    /// Holds one entry per Id: adding or updating an item with an existing Id replaces the stored
    /// item. Enumeration follows Dictionary value order, which is not guaranteed to match
    /// insertion.
    /// </summary>
    private Dictionary<int, Item> idItemMap = new Dictionary<int, Item>();
    
    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="itemContainerId">container id</param>
    public UIModelItemContainer(int itemContainerId)
    {
        this.itemContainerId = itemContainerId;
    }

    /// <summary>
    /// True when the set holds at least one listener; the setters below use it before pushing
    /// changes.
    /// </summary>
    public bool HasListeners
    {
        get
        {
            return _listeners != null & _listeners.Count > 0;
        }
    }
    
    #region properties
    private float maxCapacity;
    public float MaxCapacity
    {
        get
        {
            return maxCapacity;
        }
        set
        {
            // The new value is stored before the listeners are notified, so a listener that reads
            // MaxCapacity back sees the new value.
            maxCapacity = value;
            if (HasListeners)
                foreach (var l in _listeners)
                    l.SetMaxCapacity(maxCapacity);
        }
    }

    private int itemContainerId;
    public int ItemContainerId
    {
        get
        {
            return itemContainerId;
        }
    }

    private int entityId;

    public int EntityId
    {
        get { return entityId; }
        set
        {
            entityId = value;
            if (HasListeners)
                foreach (var l in _listeners)
                    l.SetEntityId(entityId);
        }
    }
    #endregion

    #region listener API

    /// <summary>
    /// As a HashSet, adding the same listener twice keeps a single entry.
    /// </summary>
    public HashSet<IUIModelItemContainerListener> _listeners = new HashSet<IUIModelItemContainerListener>();

    /// <summary>
    ///     Set listener for container  
    ///     It must refresh itself
    /// </summary>
    /// <seealso cref="UnityUIItemContainer"/>
    /// <param name="listener">listener object itself</param>
    public void AddListener(IUIModelItemContainerListener listener)
    {
        // Pushes id, capacity and the current items before registering, so the listener misses no
        // state. A duplicate add still resets and refills that listener.
        listener.ItemContainerId = ItemContainerId;
        listener.SetMaxCapacity(maxCapacity);
        listener.ClearItems();
        listener.AddItems(idItemMap.Values);
        _listeners.Add(listener);
    }

    public void RemoveListener(IUIModelItemContainerListener listener)
    {
        _listeners.Remove(listener);
    }
    #endregion


    #region update functions
    /// <summary>
    /// Replaces the whole content. A null sequence empties the map. Listeners are sent the given
    /// sequence rather than the map's values, so two items with the same Id leave one in the map
    /// while listeners receive both.
    /// </summary>
    public void Set(IEnumerable<Item> items)
    {
        idItemMap.Clear();
        if (items != null)
            foreach (Item it in items)
                idItemMap[it.Id] = it;
        // Every listener is cleared before any listener is refilled.
        foreach (var l in _listeners)
            l.ClearItems();
        foreach (var l in _listeners)
            l.AddItems(items);
    }

    /// <summary>
    /// Add and Update store an item the same way and differ only in which listener callback they
    /// call.
    /// </summary>
    public void Add(Item item)
    {
        idItemMap[item.Id] = item;
        foreach (var l in _listeners)
            l.AddItem(item);
    }

    /// <summary>
    /// An unknown Id leaves the map unchanged, but listeners are still told to remove it.
    /// </summary>
    public void Remove(int itemId)
    {
        idItemMap.Remove(itemId);
        foreach (var l in _listeners)
            l.RemoveItem(itemId);
    }

    public void Update(Item item)
    {
        idItemMap[item.Id] = item;
        foreach (var l in _listeners)
            l.UpdateItem(item);
    }

    #endregion

    public void Close()
    {
        // Iterates over a copy, so a CloseContainer that calls RemoveListener does not invalidate
        // the enumeration of the HashSet.
        foreach(var l in _listeners.ToList())
            l.CloseContainer();
    }
    #region IEnumerable

    public IEnumerator<Item> GetEnumerator()
    {
        return idItemMap.Values.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return idItemMap.Values.GetEnumerator();
    }
    #endregion


}
