/*
 * Draws a magenta wire box around the mesh bounds; only the centre is moved to world space, and
 * the size stays in local units.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class DebugMesh : MonoBehaviour
{
	void OnDrawGizmos ()
	{
        Gizmos.color = Color.magenta;
        Bounds bounds = GetComponent<MeshFilter>().sharedMesh.bounds;
        Gizmos.DrawWireCube(transform.TransformPoint(bounds.center), bounds.size);
	}
}
