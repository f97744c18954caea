/*
 * Each frame, shows ToggleGameObject only while the parent BodyState reports movement, and turns
 * it to face against the movement vector; nothing happens if no BodyState was found at start.
 */
using TalGameCommon.Data;
using UnityEngine;
public class ShowOnCharacterMove : MonoBehaviour {
    public GameObject ToggleGameObject;
    public bool OnPositionChange = true;
    public bool Rotate = true;

    private BodyState bodyState;
    private Vector3 position;
    public Vector3 testPosition;
    // Use this for initialization
    void Start () 
    {
        bodyState = GetComponentInParent<BodyState>();

    }
	
	// Update is called once per frame
	void Update () 
    {
        if(bodyState)
        {
            if(OnPositionChange)
            {
                ToggleGameObject.SetActive(bodyState.IsMoving);
            }
            if(Rotate)
            {
            	// Negating the movement points the object backwards along the motion.
            	ToggleGameObject.transform.rotation = Quaternion.LookRotation(bodyState.Movement * -1.0f);
            }
	    }  
    }
}
