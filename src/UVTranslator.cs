/*
 * Sets the main texture offset of this object's renderer to (u, v) every frame, in the editor as
 * well as in play mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UVTranslator : MonoBehaviour
{
    [SerializeField]
    private bool useShared = true;

    public float u = 0;
    public float v = 0;

    [SerializeField]
    private string uName;
    [SerializeField]
    private string vName;


    Renderer customRenderer;

    private void OnEnable()
    {
        if (customRenderer == null)
            customRenderer = GetComponent<Renderer>();
    }


    void Update()
    {
        if (customRenderer != null && useShared)
        {
            // Writing to sharedMaterial changes the material asset for every renderer using it;
            // with useShared off, nothing is written.
            customRenderer.sharedMaterial.SetTextureOffset("_MainTex", new Vector2(u, v));
        }
    }
}
