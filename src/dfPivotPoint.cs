/*
 * Nine pivot positions numbered row by row, from TopLeft 0 to BottomRight 8.
 */
using UnityEngine;

public enum dfPivotPoint
{
    TopLeft = 0,
    TopCenter = 1,
    TopRight = 2,
    MiddleLeft = 3,
    MiddleCenter = 4,
    MiddleRight = 5,
    BottomLeft = 6,
    BottomCenter = 7,
    BottomRight = 8,
}
