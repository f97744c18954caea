/*
 * Extension for MeshDraft that builds a new draft holding only the triangles whose centroid lies
 * inside the given bounds.
 */
using System.Collections.Generic;
using ProceduralToolkit;
using UnityEngine;

public static class MeshDraftE
{
    public static MeshDraft CutEverythingButAABB(this MeshDraft self, Bounds aabbInMeshSpace)
    {
        var result = new MeshDraft();

        // Steps one whole triangle at a time, and a trailing partial triple of indices is ignored.
        for (var i = 0; i + 2 < self.triangles.Count; i += 3)
        {
            var i0 = self.triangles[i];
            var i1 = self.triangles[i + 1];
            var i2 = self.triangles[i + 2];

            // Example: vertices (0,0,0), (3,0,0) and (0,3,0) give a centroid of (1,1,0). A
            // triangle that crosses the bounds is kept whole or dropped whole.
            var center = (self.vertices[i0] + self.vertices[i1] + self.vertices[i2]) / 3f;

            if (!aabbInMeshSpace.Contains(center)) continue;

            var start = result.vertices.Count;

            // Each kept triangle gets three fresh vertices, so the result shares no vertices, and
            // its indices count up from start.
            CopyTriangle(self.vertices, result.vertices, i0, i1, i2);

            result.triangles.Add(start);
            result.triangles.Add(start + 1);
            result.triangles.Add(start + 2);

            CopyTriangle(self.normals, result.normals, i0, i1, i2);
            CopyTriangle(self.uv, result.uv, i0, i1, i2);
            CopyTriangle(self.uv2, result.uv2, i0, i1, i2);
            CopyTriangle(self.uv3, result.uv3, i0, i1, i2);
            CopyTriangle(self.uv4, result.uv4, i0, i1, i2);
            CopyTriangle(self.colors, result.colors, i0, i1, i2);
        }

        return result;
    }

    private static void CopyTriangle<T>(List<T> source, List<T> target, int i0, int i1, int i2)
    {
        // Empty attribute lists are skipped, so a mesh without colours or UVs yields a result
        // without them. A non-empty list must be indexable by every triangle index.
        if (source.Count == 0) return;

        target.Add(source[i0]);
        target.Add(source[i1]);
        target.Add(source[i2]);
    }
}
