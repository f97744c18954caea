/*
 * Writes one colour property on every material of every renderer returned by EnumComponentsDeep.
 * It does this when enabled, and every frame while running in the editor.
 */
using UnityEngine;

public class SetMaterialColorOnEnable : MonoBehaviour
{
	public Color Color;
	public string ShaderProperty = "_Color";
	void OnEnable()
	{
		Refresh();
	}

	void Update()
	{
		if (Application.isEditor)
		{
			Refresh();
		}
	}

	void Refresh()
	{
		var lstRendererChilds = gameObject.EnumComponentsDeep<Renderer>();
		foreach(var rend in lstRendererChilds)
		{
			for(int i = 0; i < rend.materials.Length; ++i)
			{
				rend.materials[i].SetColor(ShaderProperty, Color);
			}
		}
	}
}
