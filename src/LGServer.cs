using UnityEngine;

/// <summary>
/// Server-side state in the test bed; LGNetwork moves it and reads SeqNr and CurrentInput from it.
/// </summary>
public class LGServer : UKListedBehaviour<LGServer>
{
    public int Id;
    public int SeqNr;
    public Vector3 CurrentInput;
    // Use this for initialization
    void Start()
    {

    }
	
    // Update is called once per frame
    void Update()
    {

    }
}
