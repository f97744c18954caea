/*
 * Chooses software or shader clipping, stored as 0 and 1.
 */
using UnityEngine;

public enum dfClippingMethod
{
    Software = 0,
    Shader = 1
}
