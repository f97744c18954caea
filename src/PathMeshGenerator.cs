/*
 * Turns a graph of road nodes into one flat mesh. BuildMeshPath meshes each link once with
 * CreatePathPart, which builds both halves of the strip. It then caps nodes with one link, and
 * gives nodes with no links two back-to-back caps. Across the road, vertices on the centerline and
 * at halfWidth - halfBorder are white and those at halfWidth are black, so vertex color fades over
 * the border band. Corner points come from PointAlongNInDistToLine, which places each point along
 * an averaged direction onto the segment's offset edge. Every normal is up.
 */
using System.Collections.Generic;
using System.Linq;
using ProceduralToolkit;
using UnityEngine;

public static class PathMeshGenerator
{
    /// <summary>
    /// Intersects the line through nBase along n with the line a→b shifted by dist toward -cross(b
    /// - a, up), using the cross-product line intersection formula. For a=(0,0,0), b=(1,0,0),
    /// up=(0,1,0), n=(0,0,-1), nBase=a and dist 2 it returns (0,0,-2). If n is parallel to a→b the
    /// denominator is zero and no finite point results.
    /// </summary>
    public static Vector3 PointAlongNInDistToLine(Vector3 a, Vector3 b, Vector3 nBase, float dist, Vector3 n, Vector3 up)
    {
        Vector3 lB = nBase;
        Vector3 lD = nBase + n;

        Vector3 offsetA = -Vector3.Cross(b - a, up).normalized * dist;
        Vector3 lAA = a + offsetA;
        Vector3 lBA = b + offsetA;

        Vector3 lose = lD - lB;
        Vector3 wht = lBA - lAA;
        Vector3 reinterpolate = lAA - lB;
        Vector3 lrp = Vector3.Cross(lose, wht);
        return lB + lose * (Vector3.Dot(Vector3.Cross(reinterpolate, wht), lrp) / lrp.sqrMagnitude);
    }

    /// <summary>
    /// Builds a rounded cap at a facing away from b. The inner ring holds five points at halfWidth
    /// - halfBorder: both perpendicular sides, straight back and the two 45° bisectors. The outer
    /// ring holds the matching points at halfWidth. Four fan triangles from a fill the white center
    /// and eight triangles form the border band.
    /// </summary>
    public static MeshDraft CreatePathEndAtA(Vector3 a, Vector3 b, float width, Vector3 up, float border)
    {
        float halfWidth = width / 2;
        float halfBorder = border / 2;
        Vector3 normalAB = Vector3.Cross(b - a, up).normalized;
        Vector3 normalBA = Vector3.Cross(a - b, up).normalized;

        Vector3 a_o = PointAlongNInDistToLine(a, b, a, halfWidth - halfBorder, normalAB, up);
        Vector3 b_o = PointAlongNInDistToLine(b, a, a, halfWidth - halfBorder, normalBA, up);

        Vector3 c_o = a + (a - b).normalized * (halfWidth - halfBorder);

        Vector3 c_1 = a + (((c_o + a_o) / 2) - a).normalized * (halfWidth - halfBorder);
        Vector3 c_2 = a + (((c_o + b_o) / 2) - a).normalized * (halfWidth - halfBorder);

        Vector3 a_i = PointAlongNInDistToLine(a, b, a, halfWidth, normalAB, up);
        Vector3 b_i = PointAlongNInDistToLine(b, a, a, halfWidth, normalBA, up);

        Vector3 c_i = a + (a - b).normalized * halfWidth;
        
        Vector3 d_1 = a + (((c_o + a_o) / 2) - a).normalized * halfWidth;
        Vector3 d_2 = a + (((c_o + b_o) / 2) - a).normalized * halfWidth;

        return new MeshDraft()
        {
            vertices = {
                a, b_o, c_2, c_o, c_1, a_o, b_i, d_2, c_i, d_1, a_i
            },
            normals = {
                up, up, up, up, up, up, up, up, up, up, up
            },
            colors = {
                Color.white, Color.white, Color.white, Color.white, Color.white, Color.white, Color.black, Color.black, Color.black, Color.black, Color.black
            },
            triangles = {
                0, 2, 1, 0, 3, 2, 0, 4, 3, 0, 5, 4, 1, 7, 6, 1, 2, 7, 2, 8, 7, 2, 3, 8, 3, 9, 8, 3, 4, 9, 4, 10, 9, 4, 5, 10
            }
        };
    }

    /// <summary>
    /// aa and ab are points beyond a and ba and bb points beyond b, taken from neighboring links.
    /// If both of an end's points coincide with that end, a mirrored point continues the segment
    /// straight. The first half lies on the -cross(b - a, up) side and the second half is built the
    /// same way from b to a. Each corner lies along the average of this segment's normal and the
    /// neighbor's normal, so adjacent strips meet along a shared miter.
    /// </summary>
    public static MeshDraft CreatePathPart(Vector3 aa, Vector3 ab, Vector3 a, Vector3 b, Vector3 ba, Vector3 bb, float width, Vector3 up, float border)
    {
        MeshDraft meshDraft = new MeshDraft();

        if (Vector3.Distance(aa, a) + Vector3.Distance(ab, a) <= 0)
        {
            aa = a + (a - b);
            ab = aa;
        }
        if (Vector3.Distance(ba, b) + Vector3.Distance(bb, b) <= 0)
        {
            ba = b + (b - a);
            bb = ba;
        }
        float halfWidth = width / 2;
        float halfBorder = border / 2;
        int indexStart = 0;
        Vector3 a_normal, b_normal, a_normal_b, b_normal_a, a_normal_a, c_normal, _normal;

        a_normal = -Vector3.Cross(b - a, up).normalized;
        b_normal = -Vector3.Cross(a - aa, up).normalized;
        c_normal = -Vector3.Cross(ba - b, up).normalized;

        _normal = (b_normal + a_normal) / 2;
        a_normal_b = (a_normal + c_normal) / 2;

        Vector3 a_o = PointAlongNInDistToLine(a, b, a, halfWidth - halfBorder, _normal, up);
        Vector3 b_o = PointAlongNInDistToLine(a, b, b, halfWidth - halfBorder, a_normal_b, up);
        Vector3 a_i = PointAlongNInDistToLine(a, b, a, halfWidth, _normal, up);
        Vector3 b_i = PointAlongNInDistToLine(a, b, b, halfWidth, a_normal_b, up);

        //FIRST
        meshDraft.vertices.AddRange(new Vector3[] { a, b, b_o, a_o, a_i, b_i });
        meshDraft.normals.AddRange(new Vector3[] { up, up, up, up, up, up });
        meshDraft.colors.AddRange(new Color[] { Color.white, Color.white, Color.white, Color.white, Color.black, Color.black });
        meshDraft.triangles.AddRange(new int[] {
            indexStart, indexStart + 2, indexStart + 3,
            indexStart + 2, indexStart + 0, indexStart + 1,
            indexStart + 3, indexStart + 2, indexStart + 4,
            indexStart + 2, indexStart + 5, indexStart + 4,
        });

        indexStart += 6;

        a_normal = -Vector3.Cross(a - b, up).normalized;
        b_normal = -Vector3.Cross(b - bb, up).normalized;
        a_normal_a = -Vector3.Cross(ab - a, up).normalized;

        _normal = (b_normal + a_normal) / 2;
        b_normal_a = (a_normal + a_normal_a) / 2;

        Vector3 b_o_b = PointAlongNInDistToLine(b, a, b, halfWidth - halfBorder, _normal, up);
        Vector3 a_o_a = PointAlongNInDistToLine(b, a, a, halfWidth - halfBorder, b_normal_a, up);

        Vector3 b_i_b = PointAlongNInDistToLine(b, a, b, halfWidth, _normal, up);
        Vector3 a_i_a = PointAlongNInDistToLine(b, a, a, halfWidth, b_normal_a, up);

        //SECOND
        meshDraft.vertices.AddRange(new Vector3[] { b, a, a_o_a, b_o_b, b_i_b, a_i_a });
        meshDraft.normals.AddRange(new Vector3[] { up, up, up, up, up, up });
        meshDraft.colors.AddRange(new Color[] { Color.white, Color.white, Color.white, Color.white, Color.black, Color.black });
        meshDraft.triangles.AddRange(new int[] {
            indexStart + 0, indexStart + 1, indexStart + 2,
            indexStart + 2, indexStart + 3, indexStart,
            indexStart + 3, indexStart + 2, indexStart + 4,
            indexStart + 2, indexStart + 5, indexStart + 4,
        });

        return meshDraft;
    }

    /// <summary>
    /// With one link the control point is b mirrored through a, which reads as straight. With two
    /// links it is the other neighbor. With more, b is excluded and the rest are sorted by
    /// counter-clockwise angle from the b direction; the first and last become left and right.
    /// </summary>
    private static UKTuple<Vector3, Vector3> CalculatePathSegmentControlVectorsAtA(UKImageVectorization.Node a, UKImageVectorization.Node b, Vector3 up)
    {
        Vector3 left = a.Position + (a.Position - b.Position);
        Vector3 right = a.Position + (a.Position - b.Position);
        if (a.Connected.Count == 2)
        {
            UKImageVectorization.Node other = a.GetOtherConnected(b);
            left = a.Position + other.Position - a.Position;
            right = left;
        }
        else if (a.Connected.Count > 2)
        {
            UKImageVectorization.Node[] sorted = a.Connected.Where(it => it != b).OrderBy(it => UKMathHelper.CalcAngleBetweenCCW360(it.Position - a.Position, b.Position - a.Position, up)).ToArray();
            left = sorted[0].Position;
            right = sorted[sorted.Length - 1].Position;
        }
        return new UKTuple<Vector3, Vector3>(left, right);
    }

    /// <summary>
    /// Width 6 and border 2 put the white inner edge 2 from the centerline and the black outer edge
    /// at 3.
    /// </summary>
    public static MeshDraft BuildMeshPath(Vector3 up, float width, float border, List<UKImageVectorization.Node> nodes)
    {
        MeshDraft meshDraft = new MeshDraft();

        //build parts of paths
        foreach (UKImageVectorization.Node item in nodes)
        {
            foreach (UKImageVectorization.Node connected in item.Connected)
            {
                // The Id test builds a link only from its lower-Id end, so a link listed on both
                // nodes is meshed once. BuildMeshPath hands left and right crosswise to
                // CreatePathPart, one per half.
                if (item.Id < connected.Id)
                {
                    Vector3 a = item.Position;
                    Vector3 b = connected.Position;
                    UKTuple<Vector3, Vector3> aVecs = CalculatePathSegmentControlVectorsAtA(item, connected, up);
                    UKTuple<Vector3, Vector3> bVecs = CalculatePathSegmentControlVectorsAtA(connected, item, up);
                    Vector3 aa = aVecs.a;
                    Vector3 ab = aVecs.b;
                    Vector3 ba = bVecs.b;
                    Vector3 bb = bVecs.a;
                    MeshDraft mesh = CreatePathPart(aa, ab, a, b, ba, bb, width, up, border);

                    meshDraft.Add(mesh);
                }
            }
        }

        //build starts
        foreach (UKImageVectorization.Node item in nodes)
        {
            if (item.Connected.Count == 1)
            {
                meshDraft.Add(CreatePathEndAtA(item.Position, item.Connected[0].Position, width, up, border));
            }
            else if (item.Connected.Count == 0)
            {
                // A node with no links gets two caps facing opposite ways along an axis
                // perpendicular to up, which together form a disc.
                Vector3 axisX = UKMathHelper.GetOrthogonalUnitVector(up);
                meshDraft.Add(CreatePathEndAtA(item.Position, item.Position + axisX, width, up, border));
                meshDraft.Add(CreatePathEndAtA(item.Position, item.Position - axisX, width, up, border));
            }
        }

        return meshDraft;
    }
}
