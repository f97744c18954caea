/*
 * Runs in the editor gizmo pass: sphere-casts from this object toward Target, using this object's
 * SphereCollider radius and limiting the cast to the distance between them. It draws a green line
 * when nothing is hit. On a hit it draws a red line plus a magenta sphere where the cast stopped
 * along the ray.
 */
using UnityEngine;

public class CollisionTest : MonoBehaviour
{
    public Transform Target;
    
    private void FixedUpdate()
    {
    }

    private void OnDrawGizmos()
    {
        if (Target == null)
        {
            return;
        }
        var r = GetComponent<SphereCollider>().radius;
        var ray = new Ray(transform.position, Target.position - transform.position);
        RaycastHit hitInfo;
        var result = Physics.SphereCast(ray, r, out hitInfo, Vector3.Distance(transform.position, Target.position));
        if (result)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(ray.origin, Target.position);
            Gizmos.color = Color.magenta;
            Gizmos.DrawSphere(ray.GetPoint(hitInfo.distance), r);
        }
        else
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(ray.origin, Target.position);
        }
    }
}
