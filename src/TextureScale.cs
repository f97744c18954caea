using UnityEngine;

/// <summary>
/// Resizes a texture in place, keeping its picture.
/// </summary>
public static class TextureScale
{
    /// <summary>
    /// Nearest-neighbour resize: each new pixel takes the old pixel its centre falls on, so no new
    /// colours appear.
    /// </summary>
    public static void Point(Texture2D tex, int newWidth, int newHeight)
    {
        Color[] source = tex.GetPixels();
        int oldWidth = tex.width;
        int oldHeight = tex.height;
        var result = new Color[newWidth * newHeight];
        for (int y = 0; y < newHeight; y++)
        {
            int sy = Mathf.Min(oldHeight - 1, (int)((y + 0.5f) * oldHeight / newHeight));
            for (int x = 0; x < newWidth; x++)
            {
                int sx = Mathf.Min(oldWidth - 1, (int)((x + 0.5f) * oldWidth / newWidth));
                result[y * newWidth + x] = source[sy * oldWidth + sx];
            }
        }
        tex.Resize(newWidth, newHeight);
        tex.SetPixels(result);
        tex.Apply();
    }
}
