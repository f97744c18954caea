/*
 * Instantiates the assigned prefab at start only when the scene has no EventSystem yet, so UI
 * input still gets handled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CreateEventSystemOnDemand : MonoBehaviour
{
	public GameObject Prefab;

	// Use this for initialization
	private void Start ()
	{
	    if (FindObjectOfType<EventSystem>() == null)
	    {
	        Instantiate(Prefab);
	    }
	}
}
