/*
 * Rebuilds a six-vertex flat mesh every frame, in edit mode too, from the end points, widths and
 * Up; Start creates the mesh and assigns it to the MeshFilter.
 */
using UnityEngine;

/// <summary>
/// Render a Trapezoid mesh, all its 4 lines are 
/// from StartPos to UpCenter, Start2Down,
/// DownCenter2End, Up2End
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter))]
public class SymetricTrapezoidRenderer : MonoBehaviour
{
	public Vector3 Up = new Vector3(0, 1, 0);
    public Vector3 StartPos;
    public Vector3 EndPos;
    public float StartWidth;
    public float EndWidth;
    public float StepSizeDeg;
    private Mesh trapezoidMesh;
    private UKList<Vector3> vs = new UKList<Vector3>();
    private UKList<int> tris = new UKList<int>();
    private UKList<Vector2> uvs = new UKList<Vector2>();

	void Start()
	{
		trapezoidMesh = new Mesh ();
		var mf = GetComponent<MeshFilter>();
		mf.sharedMesh = trapezoidMesh;
		UpdateMesh ();
	}

	void UpdateMesh()
	{
		vs.Clear ();
		tris.Clear ();
		uvs.Clear ();

		var dir = EndPos - StartPos;
		// Width runs perpendicular to both Up and the start-to-end direction. If that direction is
		// zero or parallel to Up, the side vector is zero and all points collapse onto the centre
		// line.
		Vector3 side = Vector3.Cross (Up, dir).normalized;

		var startPointOne = StartPos - side * StartWidth / 2;
		var startPointTwo = StartPos + side * StartWidth / 2;

		var endPointOne = EndPos - side * EndWidth / 2;
		var endPointTwo = EndPos + side * EndWidth / 2;

		// Vertices 0-2 cross the start edge and 3-5 cross back along the end edge, so u runs 0 to
		// 1 across the width and v runs from 0 at start to 1 at end.
		vs.Add (startPointOne);
		vs.Add (StartPos);
		vs.Add (startPointTwo);

		vs.Add (endPointTwo);
		vs.Add (EndPos);
		vs.Add (endPointOne);

		uvs.Add (new Vector2 (0, 0));
		uvs.Add (new Vector2 (0.5f, 0));
		uvs.Add (new Vector2 (1,0));

		uvs.Add (new Vector2 (1,1));
		uvs.Add (new Vector2 (0.5f,1));
		uvs.Add (new Vector2 (0,1));

		// Four triangles, all sharing vertex 4 at EndPos.
		tris.Add (0);
		tris.Add (4);
		tris.Add (1);

		tris.Add (0);
		tris.Add (5);
		tris.Add (4);

		tris.Add (1);
		tris.Add (4);
		tris.Add (2);

		tris.Add (2);
		tris.Add (4);
		tris.Add (3);

		trapezoidMesh.Clear ();
		trapezoidMesh.vertices = vs.ToArray ();
		trapezoidMesh.uv = uvs.ToArray ();
		trapezoidMesh.triangles = tris.ToArray ();

		trapezoidMesh.RecalculateNormals ();
	}
	void Update()
	{
		UpdateMesh ();
	}
}
