/*
 * Horizontal or vertical fill direction, implicitly numbered 0 and 1.
 */
using UnityEngine;

public enum dfFillDirection
{
    Horizontal,
    Vertical,
}
