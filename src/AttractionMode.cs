/*
 * Runs an attract loop. After Timeout seconds with no key pressed while the out-of-game menu is
 * open, it loads the timeout scene. A quit request is cancelled and replaced by loading the exit
 * scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class AttractionMode : MonoBehaviour
{

    public float Timeout = 30.0f;
    public string AttractModeSceneOnTimeout = "Scenes/trailer_intro";
    public string AttractModeSceneOnExit = "Scenes/trailer_outro";
    private float lastInputTime = 0;


    void Start()
    {
        lastInputTime = Time.realtimeSinceStartup;
    }
    void OnApplicationQuit()
    {
        Application.CancelQuit();
        SceneManager.LoadScene(AttractModeSceneOnExit);
    }
    void Update()
    {
        // While there is no menu, or the game is running or loading, the timer is held at the
        // current time, so idling there never triggers the timeout.
        if (OutOfGameMenu.Instance == null || OutOfGameMenu.Instance.fsm.State == FSMOutOfGameMenu.State.GAME || OutOfGameMenu.Instance.fsm.State == FSMOutOfGameMenu.State.LOADING)
        {
            lastInputTime = Time.realtimeSinceStartup;
            return;
        }

        if (Input.anyKey)
        {
            lastInputTime = Time.realtimeSinceStartup;
        }
        if ((Time.realtimeSinceStartup - lastInputTime) > Timeout)
        {
            SceneManager.LoadScene(AttractModeSceneOnTimeout);
        }
    }
}
