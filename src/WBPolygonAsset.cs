/*
 * Holds an Asset string for an object with a Polygon2DCollider.
 */
using UnityEngine;

[RequireComponent(typeof(Polygon2DCollider))]
public class WBPolygonAsset : MonoBehaviour
{
    public string Asset;
}
