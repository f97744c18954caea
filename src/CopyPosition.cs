using UnityEngine;

[ExecuteInEditMode]
public class CopyPosition : MonoBehaviour
{
    public Transform Source;

    private Transform Target;

	// Use this for initialization
	void Start ()
    {
        // Set in Start, so Update needs Start to have run first. Source must be assigned,
        // including in edit mode.
        this.Target = this.transform;
	}
	
	// Update is called once per frame
	void Update ()
    {
        this.Target.position = this.Source.position;
    }
}
