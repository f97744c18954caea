/*
 * Outcomes of an intersection test: none, inside or intersecting.
 */
using UnityEngine;

public enum dfIntersectionType
{
    None,
    Inside,
    Intersecting,
}
