/*
 * Always-enabled step whose Process only runs the base step, holding a list of object names as
 * configuration.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapGeneratorStepReplaceGrass : MapGeneratorStepAbstract
{
    public List<string> Param_GameObjects;

    public override bool IsEnabled()
    {
        return true;
    }

    public override void Process()
    {
        base.Process();
    }
}
