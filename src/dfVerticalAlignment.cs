/*
 * Vertical alignment choices with fixed values, from Top 0 to Bottom 2.
 */
using UnityEngine;

public enum dfVerticalAlignment
{
    Top = 0,
    Middle = 1,
    Bottom = 2
}
