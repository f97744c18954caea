/*
 * Holds one IsLow flag; the component has no logic.
 */
using UnityEngine;
using TalGameCommon;

public class WBCollisionHeight : MonoBehaviour
{
    public bool IsLow;
}
