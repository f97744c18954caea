/*
 * Forward or reverse playback direction, implicitly numbered 0 and 1.
 */
using UnityEngine;

public enum dfPlayDirection
{
    Forward,
    Reverse,
}
