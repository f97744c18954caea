/*
 * Finds a BodyState if none is set and gives its Focus child's CenterBetweenObjAndMouse the main
 * camera if it has none. Each frame it then forces the INGAME input state and moves the body by
 * Movement times CurrentSpeed.
 */
using UnityEngine;
using UnitySampleAssets.CrossPlatformInput;

public class LocalTestController : MonoBehaviour
{
	public BodyState bodyState;

	void Start()
	{
		if (bodyState == null)
		{
			bodyState = FindObjectOfType<BodyState>();
		}

		var centerBetwen = ((MonoBehaviour)this.bodyState).gameObject.transform.Find("Focus").GetComponent<CenterBetweenObjAndMouse>();
		if (centerBetwen.cam == null)
		{
			centerBetwen.cam = Camera.main;
		}
	}

	void Update()
	{
		if (bodyState == null)
		{
			return;
		}

		InputMode.Instance._ForceState(FSMInputMode.State.INGAME);

		bodyState.transform.Translate(bodyState.Movement * bodyState.CurrentSpeed * Time.deltaTime);
	}
}
