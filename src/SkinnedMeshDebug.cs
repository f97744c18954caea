/*
 * Editor aid that draws every bone of this object's SkinnedMeshRenderer as a small magenta sphere
 * joined by a line to its parent transform; it does nothing without a renderer.
 */
using UnityEngine;

public class SkinnedMeshDebug : MonoBehaviour
{
  public Transform Root;

  private void OnDrawGizmos()
  {
    SkinnedMeshRenderer skinnedMeshRenderer = this.GetComponent<SkinnedMeshRenderer>();
    if (skinnedMeshRenderer == null)
      return;
    foreach (Transform bone in skinnedMeshRenderer.bones)
    {
      Gizmos.color = Color.magenta;
      Gizmos.DrawSphere(bone.transform.position, 0.025f);
      Gizmos.DrawLine(bone.transform.position, bone.transform.parent.transform.position);
    }
  }
}
