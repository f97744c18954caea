/*
 * Holds a Template string; SelectionBase makes scene clicks select this object rather than a
 * child.
 */
using UnityEngine;

[ SelectionBase ]
public class WBEntity : MonoBehaviour
{
    public string Template;
}
