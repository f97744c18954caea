/*
 * Finds connected regions in the whole input layer. A region is kept if its centre lies in a
 * generated part of the world and, with Param_IsColorFilter, its colour is within g.ColorEpsilon
 * of Param_Input. Each kept region gets a marker child at its centre and, when prefab names are
 * set, a biome-filtered prefab whose PolygonFromMapGeneratedArea components receive the region.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/** this scripts checks for every pixel (which has a color == "Color" in parameters list in inspector) context rect and mark it as including that pixel
 */
public class MapGeneratorStepPrefabInfoArea : MapGeneratorStepOneLayer
{
	public Color Param_Input;
	public List<string> Param_GameObjects;
	public RasterConfig Param_RasterConfig;
	public bool Param_IsColorFilter;




	public override void Process()
	{
		var g = Input_Generator;

		var worldSpace = Input_ZonesX;


		var root = g.Root.CreateChild(name);

		// Names are resolved to templates or prefabs once, before the area loop, so each area only
		// picks from the resolved list.
		var prefabTemplates = Param_GameObjects.Select(it => FindTemplateOrPrefab(it)).ToList();

		var actions = Input_Layer;
		if (actions != null)
		{
			var factorMapIntoWorldSpace = (((float)worldSpace) * g.ZoneSizeWorld) / actions.width;

			var axisX = new Vector3(1f, 0f, 0f) * factorMapIntoWorldSpace;
			var axisY = new Vector3(0f, 0f, 1f) * factorMapIntoWorldSpace;

			// By default any pixel with alpha above 0.5 counts. With the colour filter, pixels
			// must also be within 0.1 of Param_Input, and the finished area's colour is checked
			// again.
			Func<int, int, Color, bool> colorFilter = (x, y, c) => { return c.a > 0.5f; };

			if (Param_IsColorFilter)
			{
				colorFilter = (x, y, c) => { return c.a > 0.5f && MapGeneratorHelper.ColorEq(c, Param_Input, 0.1f); };
			}

			var rasterNPath = UKImageVectorization.BuildPaths(actions, Param_RasterConfig.Config, null, colorFilter);

			var areas = UKImageVectorization.CreateAreas(rasterNPath.a, rasterNPath.b, rasterNPath.c, axisX, axisY);
			for (int areaIdx = 0; areaIdx < areas.Count; ++areaIdx)
			{
				var area = areas[areaIdx];
				if (IsWorldPositionGenerated(area.Center))
				{
					var isColorOk = (!Param_IsColorFilter) || MapGeneratorHelper.ColorDist(Param_Input, area.Color) <= g.ColorEpsilon;

					if (isColorOk)
					{
						var info = root.CreateChild(name + areaIdx);
						info.transform.position = area.Center;

						if (Param_GameObjects != null && Param_GameObjects.Count > 0)
						{
							var prefab = PickRandomWithBiomeFilter(prefabTemplates, area.Center);
							// When no prefab suits the biome, the marker object stays but nothing
							// is instantiated under it.
							if (prefab == null) { continue; }

							var o = GameObject.Instantiate(prefab);
							o.name = prefab.name;
							o.transform.SetParent(info.transform);
							o.transform.ResetTransformLocal();

							foreach (var poly in o.EnumComponentsDeep<PolygonFromMapGeneratedArea>())
							{
								poly.InitArea(area);
							}
						}
					}
				}
			}
		}
	}
}
