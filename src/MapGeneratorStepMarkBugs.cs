/*
 * For each problem from MapChecks.FindProblems, places an instance of Param_Prefab at the
 * problem's object, under a child of the generator root named after this step. The problem text is
 * then written into the first script value.
 */
using UnityEngine;

public class MapGeneratorStepMarkBugs : MapGeneratorStepAbstract
{
	public GameObject Param_Prefab;

	public override bool IsEnabled()
	{
		return true;
	}

	public override void Process()
	{
		var root = Input_Generator.Root.CreateChild(name);
		foreach (var problem in MapChecks.FindProblems())
		{
			var go = GameObject.Instantiate(Param_Prefab, problem.GameObject.transform.position, Quaternion.identity);
			go.transform.SetParent(root.transform);
			var scriptContext = go.GetComponentInChildren<WBEntityScriptContext>();
			var value = scriptContext.Values[0];
			value.Value = problem.Text;
			scriptContext.Values[0] = value;
		}
	}

}
