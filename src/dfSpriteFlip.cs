/*
 * Flags allow horizontal and vertical flipping together, as value 3.
 */
using UnityEngine;

[System.Flags]
public enum dfSpriteFlip
{
    None = 0,
    FlipHorizontal = 1,
    FlipVertical = 2
}
