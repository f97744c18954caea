/*
 * Builds one trigger capsule collider for each hit sphere of a spawned body, as child objects on
 * the LayerName layer, and switches them all together. They are turned off while the body is
 * locally controlled and turned back on when that stops. isActive holds the current state, so
 * spheres rebuilt on spawn match it.
 */
using System.Collections.Generic;
using TalGameCommon.Data;
using UnityEngine;

public class BodyHitSpheres : MonoBehaviour
{
    public float Height;
    public Vector3 Center;
    public string LayerName;

    private List<GameObject> hitSpheres = new List<GameObject>();
    private bool isActive = true;

    private void UpdateHitSpheres()
    {
        foreach (var item in this.hitSpheres)
        {
            item.SetActive(this.isActive);
        }
    }

    public void OnLocalControlledStop()
    {
        this.isActive = true;
        this.UpdateHitSpheres();
    }

    public void OnLocalControlledStart()
    {
        this.isActive = false;
        this.UpdateHitSpheres();
    }

    public void OnInitialBodySpawn(Body body)
    {
        // The old spheres are destroyed first, so a repeated spawn leaves a single set; a null
        // HitSpheres list leaves none.
        foreach (var item in this.hitSpheres)
        {
            Destroy(item);
        }

        this.hitSpheres.Clear();
        if (body.HitSpheres != null)
        {
            foreach (var hitsphere in body.HitSpheres)
            {
                var hitSphereGo = new GameObject("HitSphere")
                {
                    layer = LayerMask.NameToLayer(this.LayerName)
                };
                hitSphereGo.transform.parent = this.transform;
                // Positions are converted from game units into Unity space, relative to this
                // transform. Height and Center are shared by every sphere, and only the radius
                // differs.
                hitSphereGo.transform.localPosition = InGameUnits.InGameToUnity(hitsphere.Position);
                var col = hitSphereGo.AddComponent<CapsuleCollider>();
                col.height = this.Height;
                col.center = this.Center;
                col.radius = hitsphere.Radius;
                col.isTrigger = true;

                this.hitSpheres.Add(hitSphereGo);
            }
        }

        this.UpdateHitSpheres();
    }
}
