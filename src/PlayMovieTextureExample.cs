using UnityEngine;

/// <summary>
/// Example use of MimiMovie and the Mimi Movie Player
/// </summary>
public class PlayMovieTextureExample : MonoBehaviour
{

  public MimiMovie m_exMovieTex; //A reference to the MimiMovie component in the scene
  public Camera m_movieCam; //The orthographic camera facing the movie plane
  public Transform m_transMoviePlane; //The movie plane associated with the camera

  private bool m_bPaused = false;

  private void Start()
  {
    //Orient the movie plane and scale it to match the Camera
    //	(in this case, we're using an Orthographic camera.)
    if (!m_movieCam.orthographic)
    {
      Debug.LogWarning("Camera is not orthographic, canvas can not be aligned correctly");
    }
    // With orthographicSize 5 at 1920x1080 this is 10 * 1.778 = 17.78, and width is 17.78 * 0.5625
    // (9/16) = 10.
    float height = m_movieCam.orthographicSize * 2 * ((float)Screen.width) / ((float)Screen.height);
    float width = height * 0.5625f;
    // The negative x scale mirrors the plane horizontally.
    m_transMoviePlane.localScale = new Vector3(-height, width, 0.1f);
    m_exMovieTex.loadMovieFromInspector();
    m_exMovieTex.play();
  }


  private void Update()
  {
    if (Input.GetKeyDown(KeyCode.Space))
    {
      m_bPaused = !m_bPaused;
      if (m_bPaused)
      {
        // Setting timeScale to 0 stops scaled waits, such as the one in MimiMovie.updatePlugin, so
        // no new times reach the plugin.
        Time.timeScale = 0;
      }
      else
      {
        Time.timeScale = 1;
      }
    }

    //ESC
    if (Input.GetKeyDown(KeyCode.Escape))
    {
      m_exMovieTex.stop();
    }
  }
}
