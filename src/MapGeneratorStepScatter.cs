/*
 * Configuration-only single-layer step: input colors, object names, density, seed and three flags
 * matching the remove-map checks.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapGeneratorStepScatter : MapGeneratorStepOneLayer
{
    public List<Color> Param_Inputs;
    public List<string> Param_GameObjects;
    public float Param_Density;
    public int Param_Seed;
    public bool Param_CheckRemoveColliders = true;
    public bool Param_CheckRoads = true;
    public bool Param_CheckGras = true;
}
