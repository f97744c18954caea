/*
 * Holds one MovementSpeedModifier float; the component has no logic.
 */
using UnityEngine;

public class WBMovementSpeedModifier : MonoBehaviour
{
    public float MovementSpeedModifier;
}
