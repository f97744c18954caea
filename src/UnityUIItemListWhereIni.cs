/*
 * At Start, sets the sibling UnityUIItemList's predicate to keep items whose definition's INI file
 * id is in WhereAnyOfIni, or not in it when Not is set; a null def or list hides the item either
 * way.
 */
using System;
using System.Collections.Generic;
using PrilaRia;
using TalGameCommon.Data.Item;
using UnityEngine;

[RequireComponent(typeof(UnityUIItemList))]
public class UnityUIItemListWhereIni : MonoBehaviour {

	public List<string> WhereAnyOfIni;
	public bool Not = false;

	private void Start() {
		GetComponent<UnityUIItemList>().WherePredicate = (item, def) => {
			if (Not) {
				// to not show equipped items in container, check ini-id or type
				return def != null && WhereAnyOfIni != null && !WhereAnyOfIni.Contains(def.IniFileId);
			} else {
				return def != null && WhereAnyOfIni != null && WhereAnyOfIni.Contains(def.IniFileId);
			}
		};
	}
}
