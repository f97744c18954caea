// Stand-in for the fog-of-war package's FOWRenderers (global namespace), which hides an object's
// renderers while it is in the fog. Nothing is drawn, so nothing is in the fog: the object counts as
// visible as soon as it has renderers, collected from its children by Rebuild.
using UnityEngine;

public class FOWRenderers : MonoBehaviour
{
    Renderer[] renderers = new Renderer[0];

    /// <summary>
    /// Whether the object is out of the fog and has renderers to show.
    /// </summary>
    public bool isVisibleAndHasRenderers
    {
        get { return renderers.Length > 0; }
    }

    /// <summary>
    /// Collects the renderers under this object again, e.g. after its mesh was replaced.
    /// </summary>
    public void Rebuild()
    {
        renderers = GetComponentsInChildren<Renderer>(true);
    }
}
