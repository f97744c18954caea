/*
 * Holds a health value, its maximum, and a transform with head offset for placement.
 */
using UnityEngine;

public class UnityUIDataHealth : MonoBehaviour
{
    public float Current;
    public float Max;

    public Transform InGameTransform;
    public Vector3 HeadOffset = new Vector3(0, 2, 0);
    
}
