/*
 * Writes RenderQueue to the renderer's material every frame.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class SetRenderQueue : MonoBehaviour
{
  Renderer r;
  public bool UseInstance = false;
  public int RenderQueue;

  void Awake()
  {
    r   = GetComponent<Renderer>();
  }

  void Update()
  {
    // material gives this renderer its own instance, while sharedMaterial changes the asset used
    // by every renderer that shares it.
    if(UseInstance){
    r.material.renderQueue = RenderQueue;
    }
    else{
    r.sharedMaterial.renderQueue = RenderQueue;
    }
  }
}
