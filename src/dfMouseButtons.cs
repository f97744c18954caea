/*
 * A flags enum, so several buttons can be combined in one value.
 */
using UnityEngine;

[System.Flags]
public enum dfMouseButtons
{
    None = 0,
    Left = 1,
    Right = 2,
    Middle = 4
}
