/*
 * Holds a Name for an object that also carries a GraphTool.
 */
using UnityEngine;

[RequireComponent(typeof(GraphTool))]
public class WBGraph : MonoBehaviour
{
    public string Name;
}
