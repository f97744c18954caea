/*
 * Plain settings: a hide flag, a render distance (default 100) and RenderNth (default 1).
 */
using UnityEngine;

public class PrefabGroupRenderSettings : MonoBehaviour
{
    public bool Hide;
    public float RenderDistance = 100f;
    public int RenderNth = 1;
}
