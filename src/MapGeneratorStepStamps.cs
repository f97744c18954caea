/*
 * Configuration-only single-layer step holding three flags named after the remove-map checks.
 */
using UnityEngine;

public class MapGeneratorStepStamps : MapGeneratorStepOneLayer
{
    
    public bool CheckRemoveColliders = true;
    public bool CheckRoads = true;
    public bool CheckGras = true;
}
