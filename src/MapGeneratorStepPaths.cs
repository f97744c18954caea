/*
 * Turns coloured strokes in the input layer into paths. For each PathInfo, pixels near its colour
 * are vectorized into point lists, scaled from pixels to world units and stored in the PathTool on
 * a new child of this step's root. If the entry has an entity template, an entity is also placed
 * at each path's first point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapGeneratorStepPaths : MapGeneratorStepOneLayer
{
	[Serializable]
	public class PathInfo
	{
		public string Name;
		public string Type;
		public Color Color;
		public string EntityTemplate;
	}

	public RasterConfig Param_RasterConfig;
	public List<PathInfo> Param_PathInfos;

	public override void Process()
	{
		var g = Input_Generator;
		var pathsInput = Input_Layer;

		if (pathsInput != null)
		{
			var mapTextureSizePathsInput = pathsInput.width;

			// Assumes the layer width covers Input_ZonesX zones. For example, 4 zones of 64 world
			// units over 512 pixels give 0.5 units per pixel, used for both axes.
			var factorMapIntoWorldSpace = (((float)Input_ZonesX) * g.ZoneSizeWorld) / mapTextureSizePathsInput;

			var factorMapIntoWorldSpaceY = factorMapIntoWorldSpace;
			var factorMapIntoWorldSpaceX = factorMapIntoWorldSpace;

			var root = g.Root.CreateChild(name);

			foreach (var info in Param_PathInfos)
			{
				// A pixel belongs to the path only if its alpha is above 0.5 and its colour is
				// within 0.1 of info.Color. The same lambda is handed to the vectorizer.
				Func<int, int, Color, bool> filter = (x, y, c) =>
				{
					return c.a > 0.5 && MapGeneratorHelper.ColorEq(info.Color, c, 0.1f);
				};

				var PIXELS = pathsInput.GetPixels();
				for (int y = 0; y < pathsInput.height; ++y)
				{
					for (int x = 0; x < pathsInput.width; ++x)
					{
						var pxi = y * pathsInput.width + x;
						if (filter(x, y, PIXELS[pxi]))
						{
							PIXELS[pxi] = info.Color.SetA(1f);
						}
						else
						{
							PIXELS[pxi] = new Color(0f, 0f, 0f, 0f);
						}
					}
				}

				var build = UKImageVectorization.BuildPaths(pathsInput, Param_RasterConfig.Config, null, filter);
				var paths = build.a;

				// go back to world space
				for (var i = 0; i < paths.Count; ++i)
				{
					var points = paths[i];

					for (int j = 0; j < points.Count; j++)
					{
						points[j] = new Vector2(points[j].x * factorMapIntoWorldSpaceX, points[j].y * factorMapIntoWorldSpaceY);
					}
				}

				// build WBPath from the raster pathes
				for (int p = 0; p < paths.Count; p++)
				{
					var pts = paths[p];

					// The object name falls back to Type when Name is empty. "#" is replaced with
					// the path's index, so "river#" becomes "river2" for the third path.
					var fullName = (string.IsNullOrEmpty(info.Name) ? info.Type : info.Name).Replace("#", p.ToString());
					var go = root.CreateChild(fullName);
					var path = go.AddComponent<WBPath>();
					var raster = go.GetComponent<PathTool>();
					raster.IsLooping = path.IsLooping;
					path.Name = info.Name.Replace("#", p.ToString());
					path.Type = info.Type;

					raster.Points = new List<Vector2>();
					raster.Points.AddRange(pts);

					if (!string.IsNullOrEmpty(info.EntityTemplate))
					{
						var goEntity = root.CreateChild(info.EntityTemplate);
						// The entity's position comes from the first vectorized point converted
						// from in-game to Unity units.
						goEntity.transform.position = InGameUnits.InGameToUnity(pts[0]);

						var tpl = goEntity.AddComponent<WBEntity>();
						tpl.Template = info.EntityTemplate;
					}
				}
			}
		}
	}
}
