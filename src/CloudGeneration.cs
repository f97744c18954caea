using UnityEngine;
using UnityEngine.UI;

public class CloudGeneration : MonoBehaviour
{
    public Transform focus;
    public Vector2 speed = new Vector2( 0.01f, -0.002f );
    public Vector2 speed2 = new Vector2( 0.002f, -0.004f );

    [Range( 0, 1 )]
    public float strength = 0.2f;
    [Range( 1, 100 )]
    public float fluff = 20;
    [Range( 0, 1 )]
    public float alpha = 0.2f;
    public float parallax = 0.025f;

    private float timer;

    //the plane image
    public RawImage CloudImage;
    //material added to the plane
    public Material CloudMaterial;

    private Material material;

    void Awake()
    {
        // Works on a copy so that changes at runtime do not alter the shared material asset or
        // other users of it.
        material = Instantiate( CloudMaterial );
        CloudImage.material = material;
    }

    // Update is called once per frame
    void Update()
    {
        // Offsets grow with total elapsed time. With speed.x 0.01, after 100 s _Offset.x is 1.0.
        timer += Time.deltaTime;

        //writing the used value to the instantiated material
        material.SetVector( "_Offset", new Vector4( timer * speed.x, timer * speed.y, 0, 0 ) );
        material.SetVector( "_Offset2", new Vector4( timer * speed2.x, timer * speed2.y, 0, 0 ) );
        material.SetFloat( "_Strength", strength );
        material.SetFloat( "_Fluff", fluff );
        material.SetFloat( "_Alpha", alpha );

        //make the plane replicate the focus position.
        transform.position = focus.transform.position;

        //set the parallax.
        CloudImage.uvRect = new Rect( transform.position.x * parallax, transform.position.z * parallax, 1, 1 );
	}
}
