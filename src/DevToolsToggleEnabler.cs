/*
 * Switches a set of renderers, components and game objects on or off together. Start applies
 * InitialState, then registers a named toggle with DevTools if it is present, and later changes to
 * that toggle are applied the same way. Without DevTools, everything keeps InitialState.
 */
using System.Collections.Generic;
using UnityEngine;

public class DevToolsToggleEnabler : MonoBehaviour
{
	public string ToggleName;

	public bool InitialState;

	public List<MonoBehaviour> Components;

	public List<GameObject> GameObjects;

	public List<Renderer> Renderers;

	private void Start()
	{
		SetState(InitialState);
		if (UKUnitySingletonManuallyCreated<DevTools>.Instance != null)
		{
			UKUnitySingletonManuallyCreated<DevTools>.Instance.RegisterToggle(ToggleName, InitialState, base.gameObject, delegate(bool v)
			{
				SetState(v);
			});
		}
	}

	private void SetState(bool state)
	{
		// Any of the three lists may be left unassigned, and it is then skipped.
		if (Renderers != null)
		{
			foreach (Renderer renderer in Renderers)
			{
				renderer.enabled = state;
			}
		}
		if (Components != null)
		{
			foreach (MonoBehaviour component in Components)
			{
				component.enabled = state;
			}
		}
		if (GameObjects == null)
		{
			return;
		}
		foreach (GameObject gameObject in GameObjects)
		{
			gameObject.SetActive(state);
		}
	}
}
