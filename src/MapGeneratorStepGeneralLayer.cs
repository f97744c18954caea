/*
 * Layer step configuration that also chooses template names either independently at random or by
 * drawing from a shuffled pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapGeneratorStepGeneralLayer : MapGeneratorStepOneLayer
{
    public UnityEngine.Color Param_Input;

    public List<string> Param_GameObjects;
    public RasterConfig Param_RasterConfig;
    public bool Param_IsColorFilter;
    public MapGeneratorConfig.ProcessLayerType Param_Type;

    public enum PickRandomModeEnum
    {
        RANDOM,
        DRAW_WITHOUT_PUTTING_BACK
    }

    public PickRandomModeEnum Param_PickRandomMode;
    List<string> drawList = new List<string>();

    string PickRandomWithMode()
    {
        // The pool is refilled with a shuffled copy whenever it is empty. Drawing from the end
        // means that with three templates, each appears once in every three consecutive draws. The
        // pool carries over between calls.
        if (Param_PickRandomMode == PickRandomModeEnum.DRAW_WITHOUT_PUTTING_BACK)
        {
            if (drawList.Count == 0)
            {
                var randomList = Param_GameObjects.ToArray();
                randomList.Shuffle();
                drawList.AddRange(randomList);
            }

            var template = drawList[drawList.Count - 1];
            drawList.RemoveAt(drawList.Count - 1);
            return template;
        }

        return PickRandom(Param_GameObjects);
    }
}
