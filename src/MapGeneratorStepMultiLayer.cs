/*
 * Step base whose IsEnabled returns true without checking any input layer.
 */
using ProceduralToolkit;
using UnityEngine;

public class MapGeneratorStepMultiLayer : MapGeneratorStepAbstract
{
	public override bool IsEnabled()
	{
		var ok = true;
		return ok;
	}
}
