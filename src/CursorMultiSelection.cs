/*
 * Holds an inspector-assigned array of mesh renderers for cursor multi-selection.
 */
using UnityEngine;

public class CursorMultiSelection : MonoBehaviour
{
    public MeshRenderer[] mesh;
}
