/*
 * Holds editable settings, namely size, name, padding and source textures, for a texture atlas.
 */
using System.Collections.Generic;
using UnityEngine;

public class TextureAtlasTool : MonoBehaviour
{
	public int Size;
	public string Name;
	public int Padding;

    public List<Texture2D> Textures;
}
