/*
 * Places prefabs on areas traced from layer textures. For each configured area kind it creates a
 * group under the generator root and vectorizes the kind's layer into closed areas in world units.
 * Areas are kept only when their center lies in a generated region and, if filtering is on, their
 * color matches. Each kept area gets a holder object at its center, and a randomly picked prefab
 * is instantiated inside it. The area is then handed to a PolygonFromMapGeneratedArea found on the
 * copy.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapGeneratorStepSpawnAdditionalStuff : MapGeneratorStepMultiLayer
{
    public override void Process()
    {
        MapGenerator generator = Input_Generator;
        float zonesCountX = Input_ZonesX;
        foreach (MapGeneratorConfig.PrefabInfoArea info in generator.Config.PrefabInfoAreas)
        {
            // The group is created before the texture lookup, so it exists even when the layer is
            // missing.
            GameObject to = generator.Root.CreateChild(info.Name);

            Texture2D tex = FindTex(info.Layer);
            if (tex != null)
            {
                //prepare
                float pathToWorldFactor = zonesCountX * generator.ZoneSizeWorld / tex.width;
                Vector3 axisX = new Vector3(1, 0, 0) * pathToWorldFactor;
                Vector3 axisY = new Vector3(0, 0, 1) * pathToWorldFactor;

                //build areas
                UKTuple<List<List<Vector2>>, List<UKImageVectorization.Connection>, List<Color>> linesConnections = UKImageVectorization.BuildPaths(tex, info.RasterConfig.Config, null, (x, y, c) =>
                {
                    // Pixels with alpha above 0.5 count as inside an area.
                    return c.a > 0.5f;
                });
                List<UKImageVectorization.Area> areas = UKImageVectorization.CreateAreas(linesConnections.a, linesConnections.b, linesConnections.c, axisX, axisY);

                //foreach area
                for (int i = 0; i < areas.Count; i++)
                {
                    UKImageVectorization.Area area = areas[i];
                    if (!IsWorldPositionGenerated(area.Center))
                        continue;

                    //filter
                    if (info.IsColorFilter && MapGeneratorHelper.ColorDist(info.Input, area.Color) > generator.ColorEpsilon)
                        continue;

                    // The name suffix is the index in the full area list, so skipped areas leave
                    // gaps. The holder stays, empty, if no prefab is listed or found.
                    GameObject itemGO = to.CreateChild(info.Name + i.ToString());
                    itemGO.transform.position = area.Center;

                    //create go
                    if (info.GameObjects != null && info.GameObjects.Count != 0)
                    {
                        string prefabName = PickRandom(info.GameObjects);
                        GameObject prefab = FindTemplateOrPrefab(prefabName);
                        if (prefab == null)
                            continue;

                        //assign go
                        GameObject newGo = GameObject.Instantiate(prefab);
                        // Keeps the prefab's name instead of the name Instantiate gives the copy.
                        newGo.name = prefab.name;
                        newGo.transform.SetParent(itemGO.transform);
                        // Resetting the local transform puts the copy at the area center.
                        newGo.transform.ResetTransformLocal();

                        //initialize
                        PolygonFromMapGeneratedArea initializer = newGo.GetComponentInChildren<PolygonFromMapGeneratedArea>();
                        if (initializer != null)
                            initializer.InitArea(area);
                    }
                }
            }
        }
    }
}
