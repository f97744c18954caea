/*
 * Holds a Name, a Type and a looping flag for an object that also carries a PathTool.
 */
using UnityEngine;

[RequireComponent(typeof(PathTool))]
public class WBPath : MonoBehaviour
{
    [Tooltip("If this is empty the name of the GameObject gets used")]
    public string Name;
    public string Type;
    public bool IsLooping;
}
