using UnityEngine;

public class TestAnimationEvents : MonoBehaviour {

	// Use this for initialization
	void Start () {
		Debug.Log( "START" );
	}

	/// <summary>
	/// Public so an animation event can call it by name.
	/// </summary>
	public void EventTest() {
		Debug.Log( "EVENT TEST" );
	}
}
