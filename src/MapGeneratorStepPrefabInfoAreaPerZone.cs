/*
 * Places prefabs on coloured regions of the layer, one zone at a time. Process creates the shared
 * root object and clears the debug images, so it must run before ProcessZone. ProcessZone reads
 * the zone's pixels plus a one-pixel clamped border, optionally fills enclosed holes, and
 * vectorizes the pixels that pass the alpha, colour and removed-map filters. The resulting areas
 * are moved from zone-local to world coordinates, and each area that lies in generated world gets
 * a marker and a random prefab.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/** this scripts checks for every pixel (which has a color == "Color" in parameters list in inspector) context rect and mark it as including that pixel
 */
public class MapGeneratorStepPrefabInfoAreaPerZone : MapGeneratorStepOneLayer
{
	public Color Param_Input;
	public List<string> Param_GameObjects;
	public RasterConfig Param_RasterConfig;
	public bool Param_IsColorFilter;
	public bool Param_IsRemoveMapFilter;

	public bool CheckRemoveColliders = true;
	public bool CheckRoads = true;
	public bool CheckGras = true;

	private GameObject piaRoot;

	public List<Texture2D> Debug_ProcessedImages = new List<Texture2D>();
	public bool IsDebugEnabled;
	// fill holes start

	public bool Param_FillHoles;
	public int Param_FillHolesScanBoxExtend;
	public int Param_FillHolesCloseThreshold;
	public int Param_FillHolesRuns;

	// fill holes end

	public override void Process()
	{


		var g = Input_Generator;

		piaRoot = g.Root.CreateChild(name);

		Debug_ProcessedImages.Clear();
	}

	public override void ProcessZone(WBZone zone, string zoneName, int zoneX, int zoneY)
	{
		var g = Input_Generator;

		var worldSpace = Input_ZonesX;


		var actions = Input_Layer;
		if (actions != null)
		{
			var factorMapIntoWorldSpace = (((float)worldSpace) * g.ZoneSizeWorld) / actions.width;

			var axisX = new Vector3(1f, 0f, 0f) * factorMapIntoWorldSpace;
			var axisY = new Vector3(0f, 0f, 1f) * factorMapIntoWorldSpace;

			// ZoneGetPixels clamps reads at the map edge. With ZoneSizePixels 64 the buffer is
			// 66×66, matching zoneW and zoneH.
			var additionalBorder = 1;
			var zonePixels = ZoneGetPixels(zone, additionalBorder);


			// Shifts coordinates back by the border width, so buffer pixel (1,1) lines up with the
			// zone's first real pixel.
			var axisCompensation = -((float)additionalBorder * axisX) - (float)additionalBorder * axisY;

			var zoneW = g.ZoneSizePixels + 2 * additionalBorder;
			var zoneH = g.ZoneSizePixels + 2 * additionalBorder;


			// modify pixel (segmentation) to remove holes inside (with rule: a hole is a fully enclosed set of pixels)

			if (Param_FillHoles && Param_IsColorFilter)
			{
				// Hole filling only runs with the colour filter, since holes are judged against
				// Param_Input. Asking for it without the filter throws an exception.
				UKImageVectorization.RemoveHoles(zonePixels, zoneW, zoneH, Param_Input, Param_FillHolesScanBoxExtend, Param_FillHolesCloseThreshold, Param_FillHolesRuns, true);
			}
			else if (Param_FillHoles && !Param_IsColorFilter)
			{
				throw new Exception("filling of holes is only supported if the color filter is active");
			}


			// vectorize

			Func<int, int, Color, bool> colorFilter = (x, y, c) =>
			{
				// Converts buffer coordinates to zone-local pixel centres. For example, buffer x =
				// 1 becomes 0.5, the middle of the zone's first pixel, for the removed-world test.
				var px = (x - additionalBorder + 0.5f);
				var py = (y - additionalBorder + 0.5f);

				// Each filter is applied only when its flag is set; a disabled filter passes every
				// pixel.
				return c.a > 0.5f
				&& (!Param_IsColorFilter || MapGeneratorHelper.ColorEq(c, Param_Input, 0.1f))
				&& (!Param_IsRemoveMapFilter || !MapGeneratorStepRemoveMap.IsWorldRemoved(zone.transform.position + px * axisX + py * axisY, CheckRemoveColliders, CheckRoads, CheckGras));
			};

			var rasterNPath = UKImageVectorization.BuildPaths(zonePixels, zoneW, zoneH, Param_RasterConfig.Config, null, colorFilter);

			if (IsDebugEnabled)
			{
				var resultTextureDebug = new Texture2D(zoneW, zoneH, TextureFormat.RGBA32, false, true);
				resultTextureDebug.SetPixels(zonePixels);
				resultTextureDebug.Apply();
				Debug_ProcessedImages.Add(resultTextureDebug);
			}

			var areas = UKImageVectorization.CreateAreas(rasterNPath.a, rasterNPath.b, rasterNPath.c, axisX, axisY);
			for (int areaIdx = 0; areaIdx < areas.Count; ++areaIdx)
			{
				var area = areas[areaIdx];
				var zoneOffset3D = zone.transform.position;

				// Unity-space fields (Center, Points) get the zone's world position, and the
				// in-game 2D fields (CenterOld, PointsOld) get the same offset converted to
				// in-game units.
				var zoneOffset2D = CommonDataUnityGlue.ToVector2(InGameUnits.UnityToInGame(zone.transform.position));

				area.Center = area.Center + zoneOffset3D;
				area.CenterOld = area.CenterOld + zoneOffset2D;

				for (int i = 0; i < area.Points.Count; ++i)
				{
					// Points are also moved half a pixel to the pixel centre and back by the
					// border. With 0.5 units per pixel and a border of 1, each axis shifts by 0.25
					// - 0.5 = -0.25.
					area.Points[i] = area.Points[i] + zoneOffset3D + axisX / 2.0f + axisY / 2.0f + axisCompensation;
				}
				for (int i = 0; i < area.PointsOld.Count; ++i)
				{
					area.PointsOld[i] = area.PointsOld[i] + zoneOffset2D;
				}


				if (IsWorldPositionGenerated(area.Center))
				{
					var isColorOk = !Param_IsColorFilter || MapGeneratorHelper.ColorDist(Param_Input, area.Color) <= g.ColorEpsilon;

					if (isColorOk)
					{
						var info = piaRoot.CreateChild(name + areaIdx);
						info.transform.position = area.Center;

						if (Param_GameObjects != null && Param_GameObjects.Count > 0)
						{
							// Unlike the whole-map step, the prefab name is picked with PickRandom
							// and resolved afterwards, with no biome filter.
							var prefab = FindTemplateOrPrefab(PickRandom(Param_GameObjects));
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
