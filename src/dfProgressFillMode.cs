/*
 * Two progress fill modes, Stretch and Fill, stored as 0 and 1.
 */
using UnityEngine;

public enum dfProgressFillMode
{
    Stretch = 0,
    Fill = 1
}
