/*
 * Holds one Sprite string; the component has no logic.
 */
using UnityEngine;

public class WBMinimap : MonoBehaviour
{
    public string Sprite;
}
