/*
 * Builds a flat strip mesh between two local positions, with randomly displaced middle points. It
 * textures the strip, can step through texture columns, and then destroys itself or a chosen
 * object after the show time. Start reads the endpoints and derives the segment length. It then
 * runs CalcPoints, GetVerts and GenerateMesh in that order, since each fills the list or array the
 * next one reads. WaitAndAnimate runs afterward on the renderer's material, and OnDestroy releases
 * the generated mesh.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// Script to create straight meshes.
[RequireComponent (typeof (MeshFilter))]
[RequireComponent (typeof (MeshRenderer))]
public class GenerateLighningMesh : MonoBehaviour {

    /// <summary>
    /// Number of segments; below 2, Start stops with a warning and no mesh is built.
    /// </summary>
    public int m_iSegments = 2;

    public MeshFilter m_mfMeshFilter;
    public MeshRenderer m_mrMeshRenderer;
    private Mesh m_Mesh;

    public Transform m_transStart;
    public Transform m_transTarget;
    private Vector3 m_v3Direction = Vector3.one;
    private Vector3 m_v3Ortho = Vector3.one;
    private Vector3 m_v3StartPos;
    private Vector3 m_v3TargetPos;
    public float m_fShowTime = 1;

    public Transform m_transObjectToKillAfter;

    /// <summary>
    /// Fraction of half a segment length by which each middle point may slide along the line; above
    /// 1, Start stops with a warning.
    /// </summary>
    public float m_fSegmentLengthOffsetPercent;
    private float m_fSegmentLengthOffset;
    /// <summary>
    /// Largest sideways distance of a middle point from the straight line.
    /// </summary>
    public float m_fRadialOffset;

    public float m_fMeshWidth;
    private float m_fDistance;
    private float m_fEqualSegmentLength;

    public float m_fTilingDistanceThreshold;
    /// <summary>
    /// Range from which extra vertical tiling is drawn when m_bRandomAdditionalTiling is set.
    /// </summary>
    public Vector2 m_v2RandomAdditionalTiling = new Vector2(1, 2);

    public bool m_bAnimate;
    public bool m_bRandomTileOffset;
    public bool m_bRandomAdditionalTiling;
    private int m_iTextureOffset;
    /// <summary>
    /// Number of texture columns, used for the random start column, the animation steps and the UV
    /// width.
    /// </summary>
    public int m_fTextureColumns = 1;
    public string m_strTextureVariable = "_MainTex";

    private List<Vector3> m_liPointPositions = new List<Vector3>();
    private Vector3[] m_arVerts;

	// Use this for initialization
	void Start () 
    {
        // Local positions are read, so the strip lines up only when both transforms sit in the
        // same space as this object's mesh.
        m_v3StartPos = m_transStart.localPosition;
        m_v3TargetPos = m_transTarget.localPosition;

        m_fDistance = Vector3.Distance(m_v3StartPos, m_v3TargetPos);
        m_v3Direction = (m_v3TargetPos - m_v3StartPos).normalized;

        // Example: distance 10 with 4 segments gives 2.5 per segment; with an offset percent of
        // 0.4, each middle point may slide by up to 0.5.
        m_fEqualSegmentLength = m_fDistance/m_iSegments;
        m_fSegmentLengthOffset = m_fEqualSegmentLength*0.5f*m_fSegmentLengthOffsetPercent;

        if (m_iSegments < 2)
        {
            Debug.LogWarning("Segment count hast to be at least 2!");
            return;
        }

        if (m_fSegmentLengthOffsetPercent > 1)
        {
            Debug.LogWarning("Segment Offset greater 1!");
            return;
        }

        CalcPoints();
        GetVerts();
        GenerateMesh();

        StartCoroutine(WaitAndAnimate());

	}

    private void CalcPoints()
    {
        // GetOrtho gives a vector perpendicular to the line, and each middle point turns it by a
        // random angle about the line, so displacements point all around it.
        m_v3Ortho = GetOrtho(m_v3Direction).normalized;
        m_liPointPositions.Add(m_v3StartPos);
        for (int i = 0; i < m_iSegments - 1; i++)
        {
            float fRandLengthOffset = Random.Range(m_fSegmentLengthOffset*-1, m_fSegmentLengthOffset);
            // List entry i + 1 lies i + 1 segment lengths along the line plus the random slide; in
            // the example above, the first middle point lands at 2.5 ± 0.5.
            Vector3 v3BuildingPoint = m_v3StartPos + m_v3Direction*(m_fEqualSegmentLength*(i + 1) + fRandLengthOffset);
            Quaternion qRandomize = Quaternion.AngleAxis(Random.Range(0f, 360f), m_v3Direction);
            // The turn builds up on m_v3Ortho, which stays perpendicular because it only rotates
            // about the direction.
            m_v3Ortho = qRandomize*m_v3Ortho;
            Vector3 v3FinalPoint = v3BuildingPoint + m_v3Ortho*Random.Range(0f, m_fRadialOffset);
            m_liPointPositions.Add(v3FinalPoint);
        }
        // The list ends with m_iSegments + 1 points, starting and ending exactly at the two
        // endpoints.
        m_liPointPositions.Add(m_v3TargetPos);
    }

    // Point Normal Form = dp = 0
    private Vector3 GetOrtho(Vector3 v3Dir)
    {
        // Solves dot(direction, v) = 0 by keeping two components at 1 and solving for the third,
        // along a non-zero axis of the direction. For example, direction (0,0,1) gives (1,1,0). It
        // reads m_v3Direction, which is what its only caller passes, and a zero direction returns
        // (1,1,1).
        Vector3 temp = Vector3.one;
        if (m_v3Direction.z != 0f)
        {
            temp.z = (m_v3Direction.x*temp.x + m_v3Direction.y*temp.y)/(m_v3Direction.z*-1f);
            return temp;
        }
        else if (m_v3Direction.y != 0f)
        {
            temp.y = (m_v3Direction.x*temp.x + m_v3Direction.z*temp.z)/(m_v3Direction.y*-1f);
            return temp;
        }
        else if (m_v3Direction.x != 0f)
        {
            temp.x = (m_v3Direction.y*temp.y + m_v3Direction.z*temp.z)/(m_v3Direction.x*-1f);
            return temp;
        }
        return temp;
    }

    private void GetVerts()
    {
        // Vertices
        m_arVerts = new Vector3[m_liPointPositions.Count*2];
        // Each point gets two vertices, at indices 2i and 2i+1, one on each side of the line at
        // half the mesh width.
        float fWidth = m_fMeshWidth*0.5f;

        // Start
        Vector3 v3ToRight = Vector3.Cross(m_v3Direction, Vector3.up).normalized;
        m_arVerts[0] = m_v3StartPos + v3ToRight*fWidth;
        m_arVerts[1] = m_v3StartPos + v3ToRight*-1*fWidth;

        // In Between
        for (int i = 1; i<= m_liPointPositions.Count -2; i++)
        { 
            Vector3 v3ToRight2 = Vector3.Cross(m_v3Direction, Vector3.up).normalized;
            m_arVerts [i*2] = m_liPointPositions [i] + v3ToRight2*fWidth;
            m_arVerts [i * 2 + 1] = m_liPointPositions [i] + v3ToRight2*-1*fWidth;
        }

        // End
        m_arVerts [m_arVerts.Length - 2] = m_v3TargetPos + v3ToRight*fWidth;
        m_arVerts [m_arVerts.Length - 1] = m_v3TargetPos + v3ToRight*-1*fWidth;
    }

    // Put it together
    private void GenerateMesh()
    {
        // The new mesh is read back through the filter so the same instance is kept for OnDestroy.
        m_mfMeshFilter.mesh = new Mesh();
        m_Mesh = m_mfMeshFilter.mesh;
        m_Mesh.Clear();

        m_Mesh.vertices = m_arVerts;
        m_Mesh.triangles = CalcTris();
        m_Mesh.uv = CalcUV();

        m_Mesh.RecalculateNormals();
        m_Mesh.RecalculateBounds();
    }

    private IEnumerator WaitAndAnimate()
    {
        // Reading .material gives this renderer its own material copy, so the tiling and offset
        // changes below leave other users of the asset untouched.
        Material matMaterial = m_mrMeshRenderer.GetComponent<Renderer>().material;

        if (m_fDistance > m_fTilingDistanceThreshold)
        {
            // Vertical tiling is the distance divided by the threshold, rounded up; distance 7
            // with a threshold of 2 tiles the texture 4 times.
            float fNewTiling = Mathf.Ceil(m_fDistance /m_fTilingDistanceThreshold);
            Vector2 v2NewTiling = new Vector2(1, fNewTiling);
            TileTexture(matMaterial, v2NewTiling);
        }

        if (m_bRandomTileOffset)
        {
            // The integer Range excludes its upper bound, so with 4 columns the start column is 0,
            // 1 or 2, which shifts U by a multiple of 0.25.
            m_iTextureOffset = Random.Range(0, m_fTextureColumns - 1);
            OffsetTexture(matMaterial, new Vector2(1f/m_fTextureColumns*m_iTextureOffset, 0));
        }

        if (m_bRandomAdditionalTiling)
        {
            Vector2 v2OldTexture = matMaterial.GetTextureScale(m_strTextureVariable);
            float fRandTiling = Random.Range(m_v2RandomAdditionalTiling.x, m_v2RandomAdditionalTiling.y);
            // The random amount is added to whatever vertical tiling is already set, including the
            // distance-based tiling above.
            v2OldTexture.y = v2OldTexture.y + fRandTiling;
            TileTexture(matMaterial, v2OldTexture);
        }

        if (m_bAnimate)
        {
            Vector2 v2CurrentOffset = matMaterial.GetTextureOffset(m_strTextureVariable);
            // The steps split m_fShowTime evenly across the columns; with 4 columns and 1 second,
            // U advances by 0.25 every 0.25 seconds.
            for (int i = 0; i < m_fTextureColumns; i++)
            {
                yield return new WaitForSeconds(m_fShowTime/m_fTextureColumns);
                v2CurrentOffset.x += (1f/m_fTextureColumns);
                OffsetTexture(matMaterial, v2CurrentOffset);
            }
        }
        else
        {
            yield return new WaitForSeconds(m_fShowTime);
        }

        if (m_transObjectToKillAfter != null)
        {
            Destroy(m_transObjectToKillAfter.gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        // The mesh built in GenerateMesh is not released together with the object, so it is
        // destroyed here.
        if (m_Mesh != null)
        {
            Destroy(m_Mesh);
        }
    }

    private void OffsetTexture(Material _matMaterial, Vector2 _v2Offset)
    {
        _matMaterial.SetTextureOffset(m_strTextureVariable, _v2Offset);
    }

    private void TileTexture(Material _matMaterial, Vector2 _v2Tiling)
    {
        _matMaterial.SetTextureScale(m_strTextureVariable, _v2Tiling);
    }

    private int[] CalcTris()
    {
        // A strip of n vertices holds n - 2 triangles.
        int[] tris = new int[(m_arVerts.Length - 2)*3];

        for (int i = 0; i< m_arVerts.Length - 2; i++ )
        {
            // The winding alternates so all faces turn the same way; vertices 0 to 3 give the
            // triangles (0,2,1) and (1,2,3).
            if (i % 2 == 1)
            {
                tris[i*3]     = i;
                tris[i*3 + 1] = i + 1;
                tris[i*3 + 2] = i + 2;
            }
            else
            {
                tris[i*3]     = i;
                tris[i*3 + 1] = i + 2;
                tris[i*3 + 2] = i + 1;
            }
        }

        return tris;
    }

    // Calculate UVs
    private Vector2[] CalcUV()
    {
        Vector2[] uvs = new Vector2[m_arVerts.Length];
        // Number of point pairs; V runs from 0 at the start pair to 1 at the end pair.
        float fNumber = m_arVerts.Length*0.5f;

        for (int i = 0; i < fNumber; i++)
        {
            // For example, 5 pairs give V values 0, 0.25, 0.5, 0.75 and 1, while U is 0 on the
            // left vertex and one column width on the right.
            float fCurrentVertCount = i/(fNumber-1f);
            uvs[i*2] = new Vector2(0, fCurrentVertCount); 
            uvs[i*2 + 1] = new Vector2(1f/(float)m_fTextureColumns, fCurrentVertCount);
        }

        return uvs;
    }

    // Calculate Normals
    private Vector3[] SetNormals()
    {
        Vector3[] normals = new Vector3[m_arVerts.Length];

        for(int i = 0; i < m_arVerts.Length; i++)
        {
            normals[i] = Vector3.up;
        }

        return normals;
    }




}
