/*
 * Gives an object with a Polygon2DCollider a Name and a Type string.
 */
using UnityEngine;

[RequireComponent(typeof(Polygon2DCollider))]
public class WBArea : MonoBehaviour
{
    [Tooltip("If this is empty the name of the GameObject gets used")]
    public string Name;

    public string Type;
}
