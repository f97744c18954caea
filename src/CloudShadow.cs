using UnityEngine;
using UnityEngine.Serialization;

public class CloudShadow : MonoBehaviour
{
    //transform the projectors follow.
    [FormerlySerializedAs("camera")]
    public Transform cloudCamera;

    //projector added to the scene
    public GameObject ground;

    public GameObject character;

    public GameObject objects;

    //height of each projector
    public float groundStrength = 75;
    public float characterStrength = 75;
    public float objectsStrength = 75;


    //how fluffy the shadow edge is
    public float size = 10;

    //how fast the shadow is scrolling
    public Vector2 scrollSpeed = new Vector2( -0.05f, 0.02f );

    //paralax value, this is used to simulate different scrolling speeds by scaling the position
    public float paralax = 0.05f;

    public float offsetX, offsetY;

    private Transform groundTransform, characterTransform, objectsTransform;
    private Projector groundProjector, characterProjector, objectsProjector;

    /// <summary>
    /// Each of the three objects must have a Projector, otherwise Update fails on null.
    /// </summary>
    void Start()
    {
        //cache the transform, for easier assignment
        this.groundTransform = this.ground.GetComponent<Transform>();
        this.characterTransform = this.character.GetComponent<Transform>();
        this.objectsTransform = this.objects.GetComponent<Transform>();
        //cache the Projector component
        this.groundProjector = this.ground.GetComponent<Projector>();
        this.characterProjector = this.character.GetComponent<Projector>();
        this.objectsProjector = this.objects.GetComponent<Projector>();
    }

    void Update()
    {
        //replicate the camera position, but with a Y offset.
        groundTransform.position = new Vector3( cloudCamera.transform.position.x, groundStrength, cloudCamera.transform.position.z );
        characterTransform.transform.position = new Vector3( cloudCamera.transform.position.x, characterStrength, cloudCamera.transform.position.z );
        objectsTransform.transform.position = new Vector3( cloudCamera.transform.position.x, objectsStrength, cloudCamera.transform.position.z );

        // Scrolling builds up without limit over the session.
        offsetX += Time.deltaTime * scrollSpeed.x;
        offsetY += Time.deltaTime * scrollSpeed.y;

        //putting the variables into the projector material, through a Vector4
        groundProjector.material.SetVector( "_Offset", new Vector4( groundTransform.position.x * paralax + offsetX, groundTransform.position.z * paralax + offsetY, 0, size ) );
        characterProjector.material.SetVector( "_Offset", new Vector4( characterTransform.position.x * paralax + offsetX, characterTransform.position.z * paralax + offsetY, 0, size ) );
        objectsProjector.material.SetVector( "_Offset", new Vector4( objectsTransform.position.x * paralax + offsetX, objectsTransform.position.z * paralax + offsetY, 0, size ) );
    }
}
