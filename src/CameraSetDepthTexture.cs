/*
 * Applies the inspector-chosen depth texture mode to the attached camera once, at Start.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraSetDepthTexture : MonoBehaviour
{
    public DepthTextureMode Mode;
    private void Start()
    {
        GetComponent<Camera>().depthTextureMode = Mode;
    }
}
