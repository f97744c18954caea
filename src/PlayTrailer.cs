/*
 * Plays a full-screen movie with separate audio as an FSMTrailer. Start scales the movie plane to
 * the camera width at 16:9, starts the state machine and sends it a TICK trigger every TickTimeout
 * seconds. A held key sends ANY_KEY every frame. The overrides let the base state machine load,
 * play, stop and query the movie, and then leave the scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class PlayTrailer : FSMTrailer
{
    public AudioSource Audio;
    public MimiMovie Movie;
    public Camera Camera;
    public Transform TransMoviePlane;
    public GameObject Loading;
    public float TickTimeout = 0.25f;

    public string GotoSceneAfterFinish;

    public bool ShouldLoop;

    void Start()
    {
        if (!Camera.orthographic)
        {
            Debug.LogWarning("Camera is not orthographic, canvas can not be aligned correctly");
        }
        // For example, orthographic size 5 at 1920x1080 gives a screen of 10 by about 17.78 units,
        // and the plane becomes 17.78 wide and 10 high.
        var screenHeight = Camera.orthographicSize * 2;
        var screenWidth = screenHeight * Screen.width / Screen.height;
        var videoWidth = screenWidth;
        var videoHeight = videoWidth * 9 / 16;
        // The negative x scale mirrors the plane horizontally.
        TransMoviePlane.localScale = new Vector3(-videoWidth, videoHeight, 0.1f);

        StartFSM();
        InvokeRepeating("Tick", TickTimeout, TickTimeout);
    }

    void Tick()
    {
        fsm.NotifyTrigger(Trigger.TICK);
    }

    void Update()
    {
        if (Input.anyKey)
        {
            fsm.NotifyTrigger(Trigger.ANY_KEY);
        }
    }

    public override bool IsLooping()
    {
        return ShouldLoop;
    }
    public override bool IsPlaying()
    {
        return Movie != null && Movie.isPlaying;
    }
    public override void Play()
    {
        Loading.SetActive(false);
        TransMoviePlane.GetComponent<MeshRenderer>().enabled = true;
        Movie.play();
        Audio.Play();
    }
    public override void StopAndReset()
    {
        Loading.SetActive(true);
        TransMoviePlane.GetComponent<MeshRenderer>().enabled = false;
        Movie.stop();
        Audio.Stop();
    }
    public override void Goto()
    {
        // With no follow-up scene set, the application quits instead.
        if (!string.IsNullOrEmpty(GotoSceneAfterFinish))
        {
            SceneManager.LoadScene(GotoSceneAfterFinish);
        }
        else
        {
            Application.Quit();
        }
    }

    public override void Setup()
    {
        Movie.loadMovieFromInspector();
    }
}
