/*
 * Builds a trigger MeshCollider from a Trigger's convex hull and turns overlaps into OnEnterGrass
 * and OnExitGrass messages. On enter and exit the message goes to the BodyState found for the
 * other collider and, separately, to any LocalControlled among its parents, so a local player can
 * be notified through both. The mesh made in Start is destroyed in OnDestroy.
 */
using System.Collections.Generic;
using System.Linq;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using TalGameCommon.Data.Map;
using UnityEngine;

public class MapTriggerArea : MonoBehaviour
{
    public Trigger Trigger;
    Mesh meshColliderMeshData;
    MeshCollider meshCollider;

    void Start()
    {
        // Without a hull no collider or mesh is made, so no trigger events reach this object.
        if (Trigger == null || Trigger.ConvexHull == null) {
            return;
        }

        // Hull points are copied as X,Y pairs into Vector2 values for the mesh.
        meshColliderMeshData = Polygon2DCollider.CreateMesh(0, 2, Trigger.ConvexHull.Select(it => new Vector2(it.X, it.Y)), this);

        meshCollider = gameObject.AddComponent<MeshCollider>();
        // Convex keeps the hull shape, as the hull is already convex; Unity needs convex for trigger
        // mesh colliders, so check trigger events if this changes.
        meshCollider.convex = true;
        meshCollider.sharedMesh = meshColliderMeshData;
        meshCollider.isTrigger = true;
    }

    void OnTriggerEnter(Collider other)
    {
        var bodyState = FindBodyStateFromCollider(other);
        if (bodyState != null) {
            // DontRequireReceiver keeps the call silent when no component handles the message.
            bodyState.SendMessage("OnEnterGrass", SendMessageOptions.DontRequireReceiver);
        }

        var lc = other.gameObject.GetComponentInParent<LocalControlled>();
        if (lc != null) {
            lc.SendMessage("OnEnterGrass", SendMessageOptions.DontRequireReceiver);
        }
    }

    public BodyState FindBodyStateFromCollider(Collider col) {
        // A BodyState on the collider's object or a parent is preferred; otherwise the
        // LocalControlled's GetBodyState is used, and null when neither exists.
        var bodyState = col.gameObject.GetComponentInParent<BodyState>();
        if (bodyState != null) {
            return bodyState;
        }

        var lc = col.gameObject.GetComponentInParent<LocalControlled>();
        if (lc != null) {
            return lc.GetBodyState();
        }

        return null;
    }

    void OnTriggerExit(Collider other)
    {
        var bodyState = FindBodyStateFromCollider(other);
        if (bodyState != null) {
            bodyState.SendMessage("OnExitGrass", SendMessageOptions.DontRequireReceiver);
        }

        var lc = other.gameObject.GetComponentInParent<LocalControlled>();
        if (lc != null) {
            lc.SendMessage("OnExitGrass", SendMessageOptions.DontRequireReceiver);
        }
    }

    void OnDestroy()
    {
        // A mesh created at runtime is not freed with the GameObject; it stays null when Start
        // returned early.
        if (meshColliderMeshData != null) {
            GameObject.Destroy(meshColliderMeshData);
        }
    }

    static void Tri(ref List<int> idxs, int i0, int i1, int i2) {
        idxs.Add(i0);
        idxs.Add(i1);
        idxs.Add(i2);
    }

    void OnDrawGizmosSelected()
    {
        if (Trigger == null || Trigger.ConvexHull == null) {
            return;
        }

        GizmoHelper.GizmosDrawConvexHull(transform.position, Trigger.ConvexHull.ToArray());
    }
}
