/*
 * Trigger volume that sends "OnEnterGrass" or "OnExitGrass" up through the parents of any collider
 * entering or leaving it; no receiver is required.
 */
using UnityEngine;

public class GrassManager : MonoBehaviour
{
    public Color32 color;
    public Color32 outlineColor;

    private void OnTriggerEnter(Collider other)
    {
        other.SendMessageUpwards("OnEnterGrass", SendMessageOptions.DontRequireReceiver);
    }

    private void OnTriggerExit(Collider other)
    {
        other.SendMessageUpwards("OnExitGrass", SendMessageOptions.DontRequireReceiver);
    }
}
