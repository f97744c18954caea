/*
 * Draws an editor gizmo showing whether this object's position counts as removed. It is yellow
 * until the remove map exists, then red if the position is removed and green if it is kept, with
 * the sphere radius set by local X scale.
 */
using UnityEngine;

public class MapGeneratorIsWorldRemovedTester : MonoBehaviour
{
    public bool CheckRemoveColliders = true;
    public bool CheckRoads = true;
    public bool CheckGras = true;

    public void OnDrawGizmosSelected()
    {
        // Position
        var position = transform.position;
        Gizmos.color = Color.yellow;

        if (MapGeneratorStepRemoveMap.IsGenerated())
        {
            Gizmos.color = MapGeneratorStepRemoveMap.IsWorldRemoved(position, CheckRemoveColliders, CheckRoads, CheckGras) ? Color.red : Color.green;
        }

        Gizmos.DrawWireSphere(position, transform.localScale.x);
    }
}
