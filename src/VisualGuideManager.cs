/*
 * Shows and hides visual guide objects in response to messenger events. A show creates a point or
 * sphere prefab, or an empty object for other types. The object is placed at the guide's position
 * or made to follow its entity, tagged with a VisualGuideInfo holding the guide, and parented
 * under this manager. A hide destroys and forgets every tracked guide whose id matches.
 */
using System;
using System.Collections.Generic;
using TalGameCommon.Data;
using UnityEngine;

public class VisualGuideManager : MonoBehaviour {
    public GameObject PrefabPoint;
    public GameObject PrefabSphere;

    private List<VisualGuideInfo> guides = new List<VisualGuideInfo>();

    private void Start() {
        // Listeners are registered in Start, so messages sent before this object starts are not
        // seen.
        UKMessenger.AddListener<VisualGuide>("visualGuide.show", gameObject, OnShow);
        UKMessenger.AddListener<string>("visualGuide.hide", gameObject, OnHide);
    }

    private void OnHide(string id) {
        for (int i = 0; i < guides.Count; i++) {
            VisualGuideInfo vgi = guides[i];
            // Entries whose component was destroyed elsewhere read as null and are pruned here
            // too. Every guide with the id is removed, not just the first.
            if (vgi == null || vgi.Info.Id == id) {
                if (vgi != null && vgi.gameObject != null) 
                    Destroy(vgi.gameObject);
                guides.RemoveAt(i);
                // Stepping back after RemoveAt keeps the next element from being skipped.
                i--;
            }
        }
    }

    private void OnShow(VisualGuide guide) {
        GameObject inst = null;

        switch (guide.Type) {
            // Unknown types get an empty object at the origin. It is still registered, so a hide
            // with its id removes it.
            default:
                {
                    inst = new GameObject();
                    break;
                }
            case "point": {
                inst = Instantiate(PrefabPoint);
                inst.ResetTransformLocal();
                // With an entity, only position follows (linkRotation false). If the entity is not
                // found, the position falls back to Pos0, which is zero here.
                if (guide.EntityId > 0) {
                    VfxHelper.LinkToEntity(inst, new VfxManager.EffectParameter {
                        EntityId = guide.EntityId,
                        Bool = true
                    }, true, false);
                } else {
                    inst.transform.position = InGameUnits.InGameToUnity(guide.Position);
                }
                break;
            }
            case "sphere": {
                inst = Instantiate(PrefabSphere);
                inst.ResetTransformLocal();
                // Number is a uniform scale; for example, Number 3 gives a scale of (3,3,3).
                inst.transform.localScale = Vector3.one * guide.Number;
                if (guide.EntityId > 0) {
                    VfxHelper.LinkToEntity(inst, new VfxManager.EffectParameter {
                        EntityId = guide.EntityId,
                        Bool = true
                    }, true, false);
                } else {
                    inst.transform.position = InGameUnits.InGameToUnity(guide.Position);
                }
                break;
            }
        }

        inst.name = guide.Id;

        // The attached component lets OnHide match this object by guide id.
        var vgi = inst.AddComponent<VisualGuideInfo>();
        vgi.Info = guide;
        guides.Add(vgi);

        // SetParent keeps the world position, so the placement done above stays as it is.
        inst.transform.SetParent(transform);
    }
}

public class VisualGuideInfo : MonoBehaviour {
    public VisualGuide Info;
}
