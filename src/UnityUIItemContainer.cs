using System;
using System.Collections.Generic;
using System.Linq;
using PrilaRia;
using TalGameCommon.Data.Item;
using TalGameCommon.Utils;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The subclass should override the Refresh function, which will be called
/// always when the local model is changed.
/// </summary>
public abstract class UnityUIItemContainer : MonoBehaviour, IUIModelItemContainerListener {
	// Allow the definition of an item predicate so not everything we receive is used in this container
	public delegate bool ItemPredicate(Item item, ItemDefinition def);

	/// <summary>
	/// Null means every stored item passes; setting a new predicate schedules a refresh so the view
	/// is rebuilt under the new filter.
	/// </summary>
	private ItemPredicate wherePredicate = null;

	public ItemPredicate WherePredicate {
		set {
			wherePredicate = value;
			refreshNecessary = true;
		}
		get {
			return wherePredicate;
		}
	}

	/// <summary>
	/// Items are sorted ordinally by the returned string, so numbers need zero padding to sort
	/// numerically.
	/// </summary>
	public delegate string ItemOrder(Item item, ItemDefinition def);
	private ItemOrder orderFunction;

	public ItemOrder OrderFunction {
		set {
			orderFunction = value;
			refreshNecessary = true;
		}
	}

	/// <summary>
	/// Filtering and ordering run lazily on each enumeration, so callers that enumerate twice pay
	/// twice and may see different results if _items changed in between.
	/// </summary>
	public IEnumerable<Item> Items {
		get {
			// Honestly this function should not be needed at all: we should always have the
			// items in the order the server submits and the inventory is always pre-sorted
			if (orderFunction == null) {
				return _items.Where(CanTake);
			} else {
				// OrderBy is a stable sort, so items with equal keys keep their _items order.
				return _items.Where(CanTake).OrderBy((Item it) => { return SortOrder(it); } );
			}
		}
	}

	public IEnumerable<UKTuple<Item,ItemDefinition>> EnumItemsWithDefinitions() {
		foreach (var it in this.Items) {
			var def = UKUnitySingletonManuallyCreated<Items>.Instance.GetDefinitionById(it.DefinitionId);
			yield return new UKTuple<Item,ItemDefinition>(it, def);
		}
	}


	/// <summary>
	/// Each call looks the definition up again; this runs once per item per enumeration.
	/// </summary>
	private string SortOrder(Item item) {
		if (orderFunction == null) return "";
		var def = UKUnitySingletonManuallyCreated<Items>.Instance.GetDefinitionById(item.DefinitionId);
		return orderFunction(item, def);
	}

	private bool CanTake(Item item) {
		if (wherePredicate == null) return true;
		var def = UKUnitySingletonManuallyCreated<Items>.Instance.GetDefinitionById(item.DefinitionId);
		return wherePredicate(item, def);
	}

	// Unique identifier of the container
	private int itemContainerId;

	// Maximum capacity of this container
	private float maxCapacity;

	public int ItemContainerId {
		get {
			return itemContainerId;
		}
		set {
			itemContainerId = value;
		}
	}

	/// <summary>
	/// Sums weight only over items that pass the predicate, and skips items flagged
	/// IsMergedFromInventory. Example: 3 stacks of a stackable weight 2 plus one non-stackable
	/// weight 5 gives 11.
	/// </summary>
	public float Capacity {
		// Calculated over the weight of the items
		get {
			float capacity = 0;
			foreach (var item in this.Items) {
				// Looked up by the DefinitionId's string form; a null result here would throw on
				// the next access.
				ItemDefinition itemDef = GlobalBalancing.Instance.ItemDefinitions.FindByReadableId(item.DefinitionId.ToString());
				if(!item.IsMergedFromInventory)
				{
					if (itemDef.IsStackable)
						capacity += item.Stacks * itemDef.Weight;
					else
						capacity += itemDef.Weight;
				}
			}
			return capacity;
		}
	}

	public float MaxCapacity {
		get {
			return maxCapacity;
		}
	}

	// Entity id if the container is linked to an entity
	private int entityId = 0;
	public int EntityId {
		get {
			return entityId;
		}
	}

	// Stuff to be stored before the painting happens
	public List<Item> _items = new List<Item>();

	private bool isRefreshed = false;
	public bool IsRefreshed {
		get {
			return isRefreshed;
		}
	}

	// If true, a refresh is necessary during the next frame
	private bool refreshNecessary = false;

	/// <summary>
	/// Duplicates are detected by List.Contains, i.e. Equals on Item, while UpdateItem and
	/// RemoveItem match by Id.
	/// </summary>
	public void AddItems(IEnumerable<Item> itemsToAdd) {
		if (itemsToAdd == null) return;
		bool needUpdate = false;
		foreach (Item item in itemsToAdd) {
			if (!_items.Contains(item)) {
				_items.Add(item);
				// Only items visible through the predicate trigger a repaint; filtered-out items
				// are still stored.
				if (CanTake(item)) needUpdate = true;
			}
		}
		if (needUpdate)
			refreshNecessary = true;
	}
	
	public void TriggerRefresh() {
		refreshNecessary = true;
	}
	
	public void AddItem(Item item) {
		if (!_items.Contains(item)) {
			_items.Add(item);
			if (CanTake(item)) {
				refreshNecessary = true;
			}
		}
	}

	/// <summary>
	/// Replaces only the first entry with the same Id; an unknown Id is ignored and nothing is
	/// added.
	/// </summary>
	public void UpdateItem(Item item) {
		for (int cnt1 = 0; cnt1 < _items.Count; cnt1++) {
			if (_items[cnt1].Id == item.Id) {
				_items[cnt1] = item;
				if (CanTake(item)) {
					refreshNecessary = true;
				}
				break;
			}
		}
	}
	
	public void RemoveItem(int itemId) {
		for (int cnt1 = 0; cnt1 < _items.Count; cnt1++) {
			if (_items[cnt1].Id == itemId) {
				// The predicate is checked before removal, against the stored item, not a newer
				// version.
				if (CanTake(_items[cnt1])) {
					refreshNecessary = true;
				}
				_items.RemoveAt(cnt1);
				break;
			}
		}
	}

	/// <summary>
	/// IsRefreshed is true only during the frame in which Refresh ran; the flag is cleared after
	/// Refresh so changes made inside Refresh are dropped.
	/// </summary>
	public virtual void Update() {
		isRefreshed = false;
		if (refreshNecessary) {
			Refresh();
			refreshNecessary = false;
			isRefreshed = true;
		}
	}
	
	public void ClearItems() {
		_items.Clear ();
		refreshNecessary = true;
	}

	// Implements the refresh operation of the subclass
	public abstract void Refresh();
	
	// Commit the changes
	// To be implemented in derived classes
	protected virtual void OnItemDrop(UIModelItemDrag itemDrag) {}
	
	public abstract void CloseContainer ();

	/// <summary>
	/// Sums Stacks of visible items only; if the readable id is unknown, itemDef is null and the
	/// lambda throws.
	/// </summary>
	public int GetItemCountByDefinitionId(string id) {
		var itemDef = GlobalBalancing.Instance.ItemDefinitions.FindByReadableId(id);
		return this.Items.Sum((Item item) => { return (item.DefinitionId == itemDef.Id) ? item.Stacks : 0; });
	}

	public void SetMaxCapacity(float maxCapacity) {
		this.maxCapacity = maxCapacity;
		refreshNecessary = true;
	}

	public void SetEntityId(int entityId) {
		this.entityId = entityId;
		refreshNecessary = true;
	}

	/// <summary>
	/// Useful for figuring out the origin of the fields.
	/// </summary>
	public string DebugInfo() {
		return gameObject.PrintPathToRoot();
	}
}
