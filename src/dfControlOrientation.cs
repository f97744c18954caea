/*
 * Horizontal or vertical orientation, with fixed values 0 and 1.
 */
using UnityEngine;

public enum dfControlOrientation
{
    Horizontal = 0,
    Vertical = 1
}
