/*
 * Runs in edit mode as well as play mode. Each frame it writes the u/v pairs as texture offsets on
 * this object's renderer material, one pair per listed texture name, so the offsets can be
 * animated or tweaked live.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UVTranslator_new : MonoBehaviour {
    public float u;
    public float v;
    public float u2;
    public float v2;
    public float u3;
    public float v3;

    [SerializeField] private bool useShared = true;
    [SerializeField] private string[] textureNames = new string[] { "_MainTex" };

    private Renderer _renderer;

    private void OnEnable() {
        // The renderer is looked up once on enable; when the object has none, Update returns and
        // does nothing.
        if (_renderer == null) {
            _renderer = GetComponent<Renderer>();
        }
    }

    private void Update() {
        if (_renderer == null) return;

        int count = textureNames.Length;
        if (count <= 0) return;

        // sharedMaterial edits the material asset seen by every renderer using it, while material
        // gives this renderer its own instance.
        Material material = useShared ? _renderer.sharedMaterial : _renderer.material;
        material.SetTextureOffset(textureNames[0], new Vector2(u, v));
        // Only the first three names are used: (u,v) goes to index 0, (u2,v2) to index 1 and
        // (u3,v3) to index 2.
        if (count > 1) {
            material.SetTextureOffset(textureNames[1], new Vector2(u2, v2));
        }
        if (count > 2) {
            material.SetTextureOffset(textureNames[2], new Vector2(u3, v3));
        }
    }
}
