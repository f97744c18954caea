/*
 * Sets up the two item lists of a construction panel at Start. Contributions shows every item that
 * is not a blueprint, and Blueprints is filtered by optional type and INI lists. The capacity view
 * is refreshed whenever either list reports a refresh.
 */
using System.Collections.Generic;
using TalGameCommon.Data;

public class UnityUIConstruction : UnityEngine.MonoBehaviour
{	
    public UnityUIItemList Contributions;
    public UnityUIItemList Blueprints;
    public UnityUIItemCapacity Capacity;
    public List<string> WhereAnyOfType;
    public bool NotType;
    public List<string> WhereAnyOfINIType;
    public bool NotINI;
	
    void Start ()
    {
        Contributions.WherePredicate = (item, def) => def == null || def.Type != @"blueprint";
        Blueprints.WherePredicate = (item, def) =>
        {
            if (def == null || def.LinkedRecipeId != 0)
                return false;
		        
            var r1 = true;
            var r2 = true;
			
            // An empty list means no filter, and the Not flag inverts the match; for example, with
            // the list ["x"] and NotType true, a def of type "x" is rejected.
            if (WhereAnyOfType.Count > 0)
            {
                r1 = NotType ? !WhereAnyOfType.Contains(def.Type) : WhereAnyOfType.Contains(def.Type);
            }

            if (WhereAnyOfINIType.Count > 0)
            {
                r2 = NotINI ? !WhereAnyOfINIType.Contains(def.IniFileId) : WhereAnyOfINIType.Contains(def.IniFileId);
            }

            return r1 && r2;
        };
    }
    
    void Update()
    {
        if ((Contributions.IsRefreshed || Blueprints.IsRefreshed) && Capacity)
        {
            Capacity.OnRefreshItemList();
        }
    }
}
