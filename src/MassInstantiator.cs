/*
 * On Start, instantiates W × H copies of Prefab under this object in a grid, with x stepping by
 * Displacement.x along world x and y stepping by Displacement.z along world z. Displacement.y is
 * not used. The gizmo draws the same grid as spheres of radius 1 while selected.
 */
using UnityEngine;

public class MassInstantiator : MonoBehaviour
{
    public GameObject Prefab;
    public Vector3 StartPos;
    public Vector3 Displacement;
    public int W;
    public int H;

    private void Start()
    {
        for (int x = 0; x < W; x++)
        {
            for (int y = 0; y < H; y++)
            {
                GameObject go = Instantiate(Prefab);
                go.transform.parent = transform;
                go.ResetTransformLocal();
                // The world position is set after the local reset. StartPos (0,0,0) and
                // Displacement (2,5,3) put x=1, y=2 at (2,0,6).
                go.transform.position = StartPos + new Vector3(Displacement.x, 0, 0) * x + new Vector3(0, 0, Displacement.z) * y;
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        for (int x = 0; x < W; x++)
        {
            for (int y = 0; y < H; y++)
            {
                Gizmos.DrawSphere(StartPos + new Vector3(Displacement.x, 0, 0) * x + new Vector3(0, 0, Displacement.z) * y, 1.0f);
            }
        }
    }
}
