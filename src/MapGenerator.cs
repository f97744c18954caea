using System;
using System.Collections.Generic;
using ProceduralToolkit;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using TalGameCommon.Data.Map;
using UnityEngine;
using Random = UnityEngine.Random;
#if UNITY_EDITOR
using UnityEditor.SceneManagement;
#endif

public class MapGenerator : MonoBehaviour
{
    public GameObject Root;
    public float ZoneSizeWorld = 50;
    public int ZoneSizePixels = 32;
    public int ZonePixelBorder = 1;
    public int ZoneGroundSegments = 50;
    public int SplatSizeInPixels = 128;
    public float ColorEpsilon = 0.1f;

    public MapGeneratorConfig Config;
    public AssetTerrainDb AssetTerrainDb;
    public InGamePrefabDb InGamePrefabDb;
    public List<GameObject> Prefabs;
    public List<Texture2D> Textures;
    public List<string> AssetScenes;

    public int GroundSplatBlurRadius = 0;
    public int GroundSplatBlurIterations = 1;
    public bool IsSectorLimites;
    public Rect SectorLimits;
    public bool DontSaveGeneratedMapInScene;
    public int Seed;
}
