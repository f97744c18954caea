//--------------------------------------------------------------------------------
using UnityEngine;

//--------------------------------------------------------------------------------
public class GUIToggleScript : MonoBehaviour
{
	bool toggleCheck = true;
	
	//--------------------------------------------------
	void OnGUI(){
		// The toggle's state is resent to Pd as 1 or 0 on every OnGUI call, not only when it
		// changes.
		toggleCheck = GUI.Toggle(new Rect(10,10,200,200), toggleCheck, " Toggle Random in Pd");
		if(toggleCheck)
			LibPDBinding.LibPD.SendFloat("oscControl", 1);
		else
			LibPDBinding.LibPD.SendFloat("oscControl", 0);
	}
}
