//--------------------------------------------------------------------------------
using UnityEngine;

//--------------------------------------------------------------------------------
public class GUITextScript : MonoBehaviour
{
	float fromPd	= 0;
	
	//--------------------------------------------------
	// Use this for initialization
	void Start()
	{
		//Subscribe to all the sends and receives we want.
		LibPDBinding.LibPD.Subscribe("note");
		
		//And connect the required functions.
		LibPDBinding.LibPD.Float += receiveFloat;
	}
	
	//--------------------------------------------------
	void OnGUI(){
		GUI.Label(new Rect(10, 50, 300, 300), "Note from Pd: " + fromPd);
    }
	
	//--------------------------------------------------
	void receiveFloat(string nameofSend, float value){
		// Floats from other subscribed sends are ignored.
		if(string.Compare(nameofSend, "note") == 0)
			fromPd = value;
	}
}
