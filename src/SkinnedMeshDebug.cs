using UnityEngine;

public class SkinnedMeshDebug : MonoBehaviour
{
  public Transform Root;

  /// <summary>
  /// Draws each bone and a line to its parent; a root bone without a parent would throw here.
  /// </summary>
  private void OnDrawGizmos()
  {
    SkinnedMeshRenderer component = this.GetComponent<SkinnedMeshRenderer>();
    if (component == null)
      return;
    foreach (Transform bone in component.bones)
    {
      Gizmos.color = Color.magenta;
      Gizmos.DrawSphere(((Component) bone).transform.position, 0.025f);
      Gizmos.DrawLine(((Component) bone).transform.position, ((Component) ((Component) bone).transform.parent).transform.position);
    }
  }
}
