// Stand-in for the fog-of-war package's FOWEffect (global namespace), the image effect that draws the
// fog: the values the client sets on it. Nothing is drawn, so it only holds them.
using UnityEngine;

public class FOWEffect : MonoBehaviour
{
    public Color unexploredColor;
    public Color exploredColor;
    public float exploredAlpha;
    public float exploredDesaturate;

    /// <summary>
    /// Flips the fog texture vertically.
    /// </summary>
    public bool YFlip;

    public Texture2D Tex0;
    public Texture2D Tex1;
    public Texture2D Tex0_FadeTo;
    public Texture2D Tex1_FadeTo;

    /// <summary>
    /// Blend from Tex0/Tex1 (0) to Tex0_FadeTo/Tex1_FadeTo (1).
    /// </summary>
    public float TexFade;
}
