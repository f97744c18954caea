/*
 * Gives an object with a Polygon2DCollider a Phase string.
 */
using UnityEngine;

[RequireComponent(typeof(Polygon2DCollider))]
public class WBAreaSpawnPhase : MonoBehaviour
{
    public string Phase;
}
