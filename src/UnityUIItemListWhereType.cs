/*
 * At Start, sets the sibling UnityUIItemList's predicate to keep items whose definition's Type is
 * in WhereAnyOfType, or not in it when Not is set; a null def or list hides the item either way.
 */
using System;
using System.Collections.Generic;
using PrilaRia;
using TalGameCommon.Data.Item;
using UnityEngine;

[RequireComponent(typeof(UnityUIItemList))]
public class UnityUIItemListWhereType : MonoBehaviour {

	public List<string> WhereAnyOfType;
	public bool Not = false;

	private void Start() {
		GetComponent<UnityUIItemList>().WherePredicate = (item, def) => {
			if (Not) {
				// to not show equipped items in container, check ini-id or type
				return def != null && WhereAnyOfType != null && !WhereAnyOfType.Contains(def.Type);
			} else {
				return def != null && WhereAnyOfType != null && WhereAnyOfType.Contains(def.Type);
			}
		};
	}
}
