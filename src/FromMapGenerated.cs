/*
 * Base component whose four virtual hooks are empty, so a subclass overrides only the ones it
 * needs to receive areas, nodes or line data from a map generator.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using TalGameCommon.Data.Core;
using static UKImageVectorization;
using UnityEngine;
using Random = System.Random;

public class FromMapGenerated : MonoBehaviour
{
    public virtual void MapGeneratorInitArea(Area area)
    {
    }

    public virtual void MapGeneratorInitAreas(List<Area> areas)
    {
    }

    public virtual void MapGeneratorInitNodes(List<Node> nodes)
    {
    }

    public virtual void MapGeneratorInitLines(UKTuple<List<List<Vector2>>, List<Connection>, List<Color>>
        linesConnectionsColors)
    {
    }
}
