/*
 * Generates road meshes for each zone from the step's input layer. Process must run first because
 * it sets the pixel-to-world scale and axes. ProcessZone then, for each configured path,
 * vectorizes the layer into polylines and turns them into nodes scaled by those axes. It meshes
 * the nodes with PathMeshGenerator, clips the mesh to the zone's box and attaches it under the
 * zone. The LayoutPaths texture only decides whether a path is built; the geometry comes from
 * Input_Layer.
 */
using UnityEngine;

public class MapGeneratorStepRoads : MapGeneratorStepOneLayer
{
    private UKTuple<System.Collections.Generic.List<System.Collections.Generic.List<Vector2>>, System.Collections.Generic.List<UKImageVectorization.Connection>, System.Collections.Generic.List<Color>> linesConnections;
    private System.Collections.Generic.List<UKImageVectorization.Node> nodes;
    private float pathToWorldFactor;
    private Vector3 axisX;
    private Vector3 axisY;

    public override void Process()
    {
        MapGenerator generator = Input_Generator;
        float zonesCountX = Input_ZonesX;
        // World units per layer pixel across all zones. For example, 4 zones of 100 world units
        // over an 800 pixel layer gives 0.5.
        pathToWorldFactor = (float)(zonesCountX * generator.ZoneSizeWorld) / Input_Layer.width;
        axisX = new Vector3(1, 0, 0) * pathToWorldFactor;
        axisY = new Vector3(0, 0, 1) * pathToWorldFactor;
    }

    public override void ProcessZone(WBZone zone, string zoneName, int zoneX, int zoneY)
    {
        MapGenerator generator = Input_Generator;
        if (generator.Config.Paths != null)
        {
            Texture2D texPath = FindTex(generator.Config.LayoutPaths);
            foreach (MapGeneratorConfig.Path path in generator.Config.Paths)
            {
                //generate roads
                if (texPath != null)
                {
                    // Pixels with alpha above 0.5 belong to the path. The whole layer is
                    // vectorized again for every zone and later cut to the zone.
                    linesConnections = UKImageVectorization.BuildPaths(Input_Layer, path.RasterConfig.Config, null, (x, y, c) =>
                    {
                        return c.a > 0.5f;
                    });
                    nodes = UKImageVectorization.CreateNodes(linesConnections.a, linesConnections.b, axisX, axisY);
                    GameObject itemRoad = new GameObject("path_" + path.Name);
                    itemRoad.transform.SetParent(zone.transform);
                    itemRoad.transform.ResetTransformLocal();
                    // Lifts the road 0.01 above the zone.
                    itemRoad.transform.localPosition = new Vector3(0, 0.01f, 0);
                    // The clip box spans one zone in x and z and a quarter zone below and above
                    // the zone's height. A zone of size 100 at (200,0,300) gives min (200,-25,300)
                    // and max (300,25,400).
                    Vector3 boundsMin = zone.transform.position - new Vector3(0, 1, 0) * generator.ZoneSizeWorld * 0.25f;
                    Vector3 boundsMax = boundsMin + new Vector3(generator.ZoneSizeWorld, generator.ZoneSizeWorld * 0.5f, generator.ZoneSizeWorld);
                    Bounds bounds = new Bounds((boundsMin + boundsMax) * 0.5f, boundsMax - boundsMin);
                    ProceduralToolkit.MeshDraft dr = MeshDraftE.CutEverythingButAABB(PathMeshGenerator.BuildMeshPath(new Vector3(0, 1, 0), path.WidthPath, path.BorderPath, nodes), bounds);
                    // The mesh is built in world coordinates while its object sits at the zone's
                    // local origin, so it is shifted back by the zone position.
                    dr.Move(-zone.transform.position);

                    itemRoad.AddComponent<MeshRenderer>().sharedMaterial = path.MaterialPath;
                    AssignMesh(itemRoad.AddComponent<MeshFilter>(), dr);
                }
            }
        }
    }
}
