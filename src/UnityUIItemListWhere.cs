/*
 * Installs a filter on the sibling UnityUIItemList at Start. An item is kept when the definition
 * field picked by Type (type, INI file id or provides) is in WhereAnyOf, or is not in it when Not
 * is set. Items merged from inventory are dropped while ShowInventoryItems is false.
 */
using System;
using System.Collections.Generic;
using PrilaRia;
using TalGameCommon.Data.Item;
using UnityEngine;

[RequireComponent(typeof(UnityUIItemList))]
public class UnityUIItemListWhere : MonoBehaviour {
	
	public enum FieldType {TYPE, INI, PROVIDES}

	public FieldType Type;
	public List<string> WhereAnyOf;
	public bool Not = false;
	public bool ShowInventoryItems = true;

	private void Start() {
		GetComponent<UnityUIItemList>().WherePredicate = (item, def) => {
			string field = null;

			switch (Type) {
				case FieldType.INI:
					field = def.IniFileId;
					break;
				case FieldType.PROVIDES:
					field = def.Provides;
					break;
				case FieldType.TYPE:
					field = def.Type;
					break;
				default:
					field = null;
					break;
			}

			// Not only flips the Contains test; a null WhereAnyOf list or a null item hides the
			// entry in both modes.
			if (Not) {
				// to not show equipped items in container, check ini-id or type
				return def != null && WhereAnyOf != null && !WhereAnyOf.Contains(field) && item != null && (ShowInventoryItems || !item.IsMergedFromInventory);
			} else {
				return def != null && WhereAnyOf != null && WhereAnyOf.Contains(field) && item != null && (ShowInventoryItems || !item.IsMergedFromInventory);
			}
		};
	}
}
