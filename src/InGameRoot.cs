/*
 * Gives in-game code a singleton-held reference to an object recycler.
 */
using UnityEngine;

public class InGameRoot : UKUnitySingletonManuallyCreated<InGameRoot> {
	public UKObjectRecycler Recycler;
}
