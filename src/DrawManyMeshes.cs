/*
 * Batches mesh draws. Meshes are queued per material, drawn each frame with Graphics.DrawMesh
 * relative to this object's transform, and can be merged once by Bake into a few combined meshes.
 * AddPrefab expands a prefab into its mesh parts through a static per-prefab renderer cache, and
 * each part becomes an AddMesh call. After Bake the per-material queue is dropped and Update draws
 * only the baked list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DrawManyMeshes : MonoBehaviour
{
    /// <summary>
    /// Static and shared by every instance, keyed by prefab; ClearCache empties it.
    /// </summary>
    private static Dictionary<GameObject, MeshRenderer[]> prefabPartsCache = new Dictionary<GameObject, MeshRenderer[]>();

    public LayerMask Layer;

    private Dictionary<Material, List<DrawOp>> materialDrawOpsMap = new Dictionary<Material, List<DrawOp>>();

    /// <summary>
    /// Upper limit on how many queued draws one baked mesh combines.
    /// </summary>
    public int EntriesPerBake = 2000;

    private List<DrawOp> bakedDrawOps;
    /// <summary>
    /// Reused between chunks when the next chunk has the same length.
    /// </summary>
    private CombineInstance[] combine;

    public static void ClearCache()
    {
        prefabPartsCache.Clear();
    }

    public void AddPrefab(GameObject prefab, Vector3 position, Vector3 rotation, Vector3 scale)
    {
        var m = Matrix4x4.TRS(position, Quaternion.Euler(rotation), scale);

        MeshRenderer[] partsFromPrefab = null;
        if (!prefabPartsCache.TryGetValue(prefab, out partsFromPrefab))
        {
            // The renderer list is read only on the first use of each prefab; later calls reuse
            // the cached array.
            partsFromPrefab = prefab.EnumComponentsDeep<MeshRenderer>().ToArray();
            prefabPartsCache[prefab] = partsFromPrefab;
        }
        for (int i = 0; i < partsFromPrefab.Length; ++i)
        {
            MeshRenderer mr = partsFromPrefab[i];
            var mesh = mr.GetComponent<MeshFilter>().sharedMesh;
            // Renderers whose MeshFilter has no mesh contribute nothing.
            if (mesh == null)
            {
                continue;
            }

            var subRelative = PrefabGroup.CalculateTransformation(mr.transform, prefab.transform);
            // In m * subRelative the part's own matrix is applied first and the placement matrix m
            // second.
            AddMesh(mesh, mr.sharedMaterial, m * subRelative);
        }
    }

    public void AddMesh(Mesh mesh, Material material, Matrix4x4 matrix)
    {
        List<DrawOp> drawOps = null;
        if (!materialDrawOpsMap.TryGetValue(material, out drawOps))
        {
            drawOps = new List<DrawOp>();
            materialDrawOpsMap[material] = drawOps;
        }

        // The material is kept in the op as well as the key, so draw lists need no map lookup.
        drawOps.Add(new DrawOp { Mesh = mesh, Material = material, Matrix = matrix });
    }

    public void AddMesh(Mesh mesh, Material material, Vector3 position, Vector3 rotation, Vector3 scale)
    {
        AddMesh(mesh, material, Matrix4x4.TRS(position, Quaternion.Euler(rotation), scale));
    }

    public void Bake()
    {
        bakedDrawOps = new List<DrawOp>();

        foreach (KeyValuePair<Material, List<DrawOp>> kvp in materialDrawOpsMap)
        {
            var drawOps = kvp.Value;
            int start = 0;
            while (start < drawOps.Count)
            {
                // The last chunk takes what remains: 4500 ops with EntriesPerBake 2000 give chunks
                // of 2000, 2000 and 500.
                int count = Mathf.Min(EntriesPerBake, drawOps.Count - start);
                bakedDrawOps.Add(BakeOpsWithSameMaterial(drawOps, start, count, kvp.Key));

                start += EntriesPerBake;
            }
        }

        // Clearing the queue makes Update switch permanently to the baked list.
        materialDrawOpsMap = null;
    }

    DrawOp BakeOpsWithSameMaterial(List<DrawOp> drawOps, int start, int count, Material material)
    {
        if (combine == null || combine.Length != count)
        {
            combine = new CombineInstance[count];
        }

        for (int i = start; i < start + count; ++i)
        {
            combine[i - start].mesh = drawOps[i].Mesh;
            combine[i - start].transform = drawOps[i].Matrix;
        }

        Mesh mesh = new Mesh();
        // The last two arguments merge all parts into one submesh and apply each CombineInstance
        // transform, so the baked op needs only the identity matrix.
        mesh.CombineMeshes(combine, true, true);

        return new DrawOp
        {
            Material = material,
            Matrix = Matrix4x4.identity,
            Mesh = mesh
        };
    }

    /// <summary>
    /// Ops are not persistent, so Graphics.DrawMesh has to be issued again every frame.
    /// </summary>
    void Update()
    {
        if (bakedDrawOps != null)
        {
            DrawList(bakedDrawOps);
            return;
        }

        foreach (KeyValuePair<Material, List<DrawOp>> kvp in materialDrawOpsMap)
        {
            DrawList(kvp.Value);
        }
    }

    void DrawList(List<DrawOp> drawOps)
    {
        for (int i = 0, n = drawOps.Count; i < n; ++i)
        {
            var e = drawOps[i];
            // Pre-multiplying by localToWorldMatrix makes every op relative to this object, so
            // moving it moves all drawn meshes.
            Graphics.DrawMesh(e.Mesh, transform.localToWorldMatrix * e.Matrix, e.Material, Layer);
        }
    }

    [System.Serializable]
    struct DrawOp
    {
        public Mesh Mesh;
        public Material Material;
        public Matrix4x4 Matrix;
    }
}
