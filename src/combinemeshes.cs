/*
 * Component holding only an asset path and name; it requires a MeshFilter and a MeshRenderer.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class CombineMeshes : MonoBehaviour
{
	public string assetPath = "/Props/Generated/";
	public string assetName = "default";
}
