/*
 * Rebuilds a preview mesh of the exported roads on every Update and draws it with the chosen
 * material and layer. The previous mesh is destroyed first so meshes do not pile up. OnDestroy
 * frees the last one.
 */
using UnityEngine;
using System.Collections.Generic;
using static UKImageVectorization;
using TalGameCommon.Data.Map;
using System.Linq;
using TalGameCommon.Data.Core;

[ExecuteInEditMode]
[RequireComponent(typeof(WBRoads))]
public class WBRoadsPreview : MonoBehaviour {

    public Material Material;
    public LayerMask RenderLayer;

    private Mesh previewMesh;

    private void Update() {
        if (previewMesh != null) {
            DestroyImmediate(previewMesh);
        }
        previewMesh = Generate();

        Graphics.DrawMesh(previewMesh, transform.position, transform.rotation, Material, RenderLayer.value);
    }

    private void OnDestroy() {
        if (previewMesh != null) {
            DestroyImmediate(previewMesh);
        }
    }

    /// <summary>
    /// Exports with parts of at most 50 units at the origin, because the mesh is drawn at this
    /// transform's position. Node ids equal export indices, so ConnectedViaIndex maps straight into
    /// the nodes list.
    /// </summary>
    private Mesh Generate() {
        WBRoads wbRoads = GetComponent<WBRoads>();
        MapRoads roads = wbRoads.Export(50f, Vector3.zero);

        List<Node> nodes = roads.Nodes.Select((it, index) => new Node() {
            Id = index,
            Position = InGameUnits.InGameToUnity(it.Position, 0),
            OldPosition2D = new Vector2(it.Position.X, it.Position.Y),
            Connected = new List<Node>()
        }).ToList();

        // Links are resolved in a second pass because they refer to Node objects that must all
        // exist first.
        for (int i = 0; i < nodes.Count; i++) {
            nodes[i].Connected = roads.Nodes[i].ConnectedViaIndex.Select(it => nodes[it]).ToList();
        }

        // The fixed (0, 1, 0) is passed as the first argument to BuildMeshPath.
        return PathMeshGenerator.BuildMeshPath(
            new Vector3(0, 1f, 0),
            wbRoads.WidthPath,
            wbRoads.BorderPath,
            nodes
        ).ToMesh();
    }

}
