/*
 * Gathers all entities under a WBRoot once and hands that list to every rule component that
 * EnumComponentsDeep yields.
 */
using System.Linq;
using UnityEngine;

public class MapGeneratorStepEntityScriptingValues : MapGeneratorStepMultiLayer
{
    public override void Process()
    {
        var allEntities = FindObjectsOfType<WBEntity>()
            .Where(it => it.GetComponentInParent<WBRoot>() != null)
            .ToList();

        foreach (var obj in gameObject.EnumComponentsDeep<MapGeneratorStepEntityScriptingValuesEntity>())
        {
            obj.Process(allEntities);
        }
    }
}
