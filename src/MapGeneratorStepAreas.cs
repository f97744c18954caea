/*
 * Turns coloured regions of the layer texture into polygon area objects under a new child of the
 * generator root. Each AreaInfo is handled separately: pixels matching its colour are traced into
 * paths, then converted to world-space polygons. Each polygon becomes a WBArea object with a hull.
 * When EntityTemplate is set, it also gets a WBEntity placed at its centre.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapGeneratorStepAreas : MapGeneratorStepOneLayer
{
    public RasterConfig Param_RasterConfig;

    public List<AreaInfo> Param_AreaInfos;

    public override void Process()
    {
        MapGenerator generator = Input_Generator;
        Texture2D trackTexture = Input_Layer;

        if (trackTexture == null)
        {
            return;
        }

        // World units per pixel. For example, 4 zones of 100 units across a 400-pixel texture give
        // 1 unit per pixel.
        float distance = Input_ZonesX * generator.ZoneSizeWorld / trackTexture.width;

        var distanceX = new Vector3(1, 0, 0) * distance;
        var distanceY = new Vector3(0, 0, 1) * distance;

        GameObject root = generator.Root.CreateChild(name);

        foreach (AreaInfo info in Param_AreaInfos)
        {
            // A pixel belongs to the area when it is mostly opaque and within 0.1 of the
            // configured colour.
            Func<int, int, Color, bool> funIsPathPixel = (x, y, c) => c.a > 0.5f && MapGeneratorHelper.ColorEq(info.Color, c, 0.1f);

            Color[] pixels = trackTexture.GetPixels();
            for (int x = 0; x < trackTexture.width; x++)
            {
                for (int y = 0; y < trackTexture.height; y++)
                {
                    // Pixels are stored row by row, so the index is y times width plus x.
                    int index = y * trackTexture.width + x;
                    // Matching pixels become the area colour at full alpha and all others become
                    // fully transparent.
                    if (funIsPathPixel(y, x, pixels[index]))
                    {
                        pixels[index] = info.Color.SetA(1f);
                    }
                    else
                    {
                        pixels[index] = new Color(0, 0, 0, 0);
                    }
                }
            }

            var trackTuple = UKImageVectorization.BuildPaths(trackTexture, Param_RasterConfig.Config, null, funIsPathPixel);
            // distanceX and distanceY scale pixel steps onto world X and Z.
            List<UKImageVectorization.Area> areas = UKImageVectorization.CreateAreas(trackTuple.a, trackTuple.b, trackTuple.c, distanceX, distanceY);

            for (var index = 0; index < areas.Count; index++)
            {
                UKImageVectorization.Area area = areas[index];
                // The first "#" and any later ones are replaced by the area index, so "Lake#" at
                // index 2 becomes "Lake2". An empty Name falls back to Type.
                string name = (string.IsNullOrEmpty(info.Name) ? info.Type : info.Name).Replace("#", index.ToString());
                GameObject go = root.CreateChild(name);
                WBArea template = go.AddComponent<WBArea>();
                Polygon2DCollider collider = go.GetComponent<Polygon2DCollider>();

                template.Name = info.Name.Replace("#", index.ToString());
                template.Type = info.Type;

                // The hull is reset before setting the new world-space outline.
                collider.HullInLocalSpace = new List<Vector2>();
                collider.SetHullFromWorldSpace(area.Points);

                if (!string.IsNullOrEmpty(info.EntityTemplate))
                {
                    // The entity is created under the step root, not under the area object.
                    GameObject es = root.CreateChild(info.EntityTemplate);
                    es.transform.position = area.Center;

                    var entity = es.AddComponent<WBEntity>();
                    entity.Template = info.EntityTemplate;
                }
            }
        }
    }

    [Serializable]
    public class AreaInfo
    {
        public string Name, Type;
        public Color Color;
        public string EntityTemplate;
    }
}
