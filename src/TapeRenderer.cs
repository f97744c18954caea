using UnityEngine;

/// <summary>
/// Create a tape mesh that is follow the start and end point, always face the up direction.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter))]
public class TapeRenderer : MonoBehaviour
{
	private Mesh tapeMesh;

	Vector3[] vs = new Vector3[4];
	int[] tris = new int[6]{3,2,0,2,1,0};// 0 1 2 3 makes a quad
	Vector2[] uvs = new Vector2[]{new Vector2(0,0),	new Vector2(1,0),new Vector2(1,1),new Vector2(0,1)};

	public Vector3 TapeStart;
	public Vector3 TapeEnd;
	public Vector3 TapeUp;
	public float TapeWidth;

	// Use this for initialization
	void Start () {
		tapeMesh = new Mesh ();
		var mf = GetComponent<MeshFilter>();
		mf.sharedMesh = tapeMesh;
		UpdateTapeMesh ();
	}

	void UpdateTapeMesh() {
		Vector3 tapeDir = TapeEnd - TapeStart;

		// The width vector is perpendicular to both the tape direction and TapeUp. It becomes zero
		// if the two are parallel, and the tape then collapses.
		Vector3 vWidth = Vector3.Cross(tapeDir, TapeUp).normalized * TapeWidth / 2;
		// Vertices 2 and 3 are offset by the full tapeDir, so the tape ends exactly at TapeEnd.
		vs [0] =  TapeStart + vWidth;
		vs [1] =  TapeStart - vWidth;	
		vs [3] =  TapeStart + vWidth + tapeDir;
		vs [2] =  TapeStart - vWidth + tapeDir;	

		tapeMesh.Clear ();
		tapeMesh.vertices = vs;
		tapeMesh.triangles = tris;// it index the verts
		tapeMesh.uv = uvs;
		tapeMesh.RecalculateNormals ();
	}
	
	// Update is called once per frame
	void LateUpdate () {
		UpdateTapeMesh ();
	}
}
