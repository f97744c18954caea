using System.Collections;
using UnityEngine;

/// <summary>
/// Orthographic Camera and plane setup with a Mimi Movie Script.
/// </summary>
public class MimiMovie : MonoBehaviour
{
  //-- PUBLIC ---
  //
  /// <summary>
  /// Relative to your Streaming Assets folder
  /// </summary>
  public string m_strMoviePath = "/movies";

  /// <summary>
  /// Public for editor display. 
  /// First in array will be selected by default.
  /// </summary>
  [HideInInspector]
  public string[] m_arStrMovieFiles;

  /// <summary>
  /// Currently selected file index.
  /// </summary>
  [HideInInspector]
  public int m_iSelectedMovie;

  /// <summary>
  /// White
  /// </summary>
  public Material m_matGamma;

  /// <summary>
  /// Grey
  /// </summary>
  public Material m_matLinear;
  //
  //-- PRIVATE --
  //
  /// <summary>
  /// Dynamic material selection between Linear and Gamma.
  /// </summary>
  private Material m_matMovie;

  //-- CALLBACK SYSTEM --

  /// <summary>
  /// Bool set from callback.
  /// </summary>
  public static bool s_bMovieFinishedCallback = false;

  /// <summary>
  /// Allow callback to access the calling instance's game object
  /// </summary>
  private static GameObject s_goCallbackObject;

  private Texture2D m_texMovie;
  private bool m_bMovieRunning;
  private bool m_bPluginInitialized;

  private float m_fStartTime;
  private float m_fOffsetTime;

  /// <summary>
  /// Is the movie playing?
  /// </summary>
  public bool isPlaying
  {
    get
    {
      return m_bMovieRunning;
    }
  }
  /// <summary>
  /// Is the plugin initialized and receiving data
  /// </summary>
  public bool bIsInitialized
  {
    get
    {
      return m_bPluginInitialized;
    }
  }

  void Awake()
  {
    // Assigning sharedMaterial does not create a per-renderer copy, so setting mainTexture later
    // changes the chosen material asset itself.
    ColorSpace cs = QualitySettings.activeColorSpace;
    if (cs == ColorSpace.Gamma)
    {
      m_matMovie = GetComponent<Renderer>().sharedMaterial = m_matGamma;
    }
    else if (cs == ColorSpace.Linear)
    {
      m_matMovie = GetComponent<Renderer>().sharedMaterial = m_matLinear;
    }
    else
    {
      Debug.LogWarning("Colorspace uninitialized, unable to select correct material");
    }
  }

  void OnDestroy()
  {
    resetPlugin();
  }

  /// <summary>
  /// Point the callback handler towards a specific instance
  /// </summary>
  /// <param name="_goCallbackObject"></param>
  public void registerCallbackObject(GameObject _goCallbackObject)
  {
    s_goCallbackObject = _goCallbackObject;
  }

  /// <summary>
  /// Load selected movie from inspector
  /// </summary>
  public void loadMovieFromInspector()
  {
    if (m_iSelectedMovie >= m_arStrMovieFiles.Length)
    {
      Debug.LogError("Movie selection invalid. \nRefresh inspector and select correct file.", this);
      return;
    }

    string strClipPath = m_arStrMovieFiles[m_iSelectedMovie];
    loadMovieFromFilename(strClipPath);
  }

  /// <summary>
  /// Initialize and load a movie
  /// </summary>
  /// <param name="_strMovieName">Filename with extension from movie folder, with no directory path</param>
  public void loadMovieFromFilename(string _strMovieName)
  {
    // The path is built as streamingAssetsPath + m_strMoviePath + "/" + name, so m_strMoviePath
    // needs its leading slash. Setup must run before the size queries, which report the loaded
    // video.
    RenderingPlugin.SetupPlugin(Application.streamingAssetsPath + m_strMoviePath + "/" + _strMovieName, movieFinishedCallback, debugLogCallback);
    int videoWidth = RenderingPlugin.GetVideoWidth();
    int videoHeight = RenderingPlugin.GetVideoHeight();
        
    // No mipmaps; the last argument marks the texture as linear, so Unity does no sRGB conversion
    // on it.
    m_texMovie = new Texture2D(videoWidth, videoHeight, TextureFormat.ARGB32, false, true);
    //Bilinear
    m_texMovie.filterMode = FilterMode.Bilinear;
    m_texMovie.wrapMode = TextureWrapMode.Clamp;
    //Anisotropic filtering
    m_texMovie.anisoLevel = 0;
    m_texMovie.Apply();

    //Apply texture to gamma or linear material
    m_matMovie.mainTexture = m_texMovie;

    //Configure the plugin to communicate with this texture
    RenderingPlugin.SetTextureFromUnity(m_texMovie.GetNativeTexturePtr());
    m_bPluginInitialized = true;
  }

  /// <summary>
  /// Start the currently loaded movie
  /// </summary>
  public void play()
  {
    // Each call starts its own updatePlugin loop. reset stops them through StopAllCoroutines.
    m_bMovieRunning = true;
    m_fStartTime = Time.realtimeSinceStartup;
    m_fOffsetTime = 0f;
    StartCoroutine(updatePlugin());
  }

  #region Delegates
  public static void movieFinishedCallback()
  {
    s_bMovieFinishedCallback = true;
  }

  public static void debugLogCallback(string _str)
  {
    Debug.Log("FROM PLUGIN: \n" + _str);
  }
  #endregion

  public void setAudioSyncTime(float _fTime)
  {
    if (m_bMovieRunning)
    {
      // If the movie started at real time 100 s, it is now 103 s, and the audio is at 2.5 s, the
      // offset is -0.5 and the plugin receives 102.5.
      m_fOffsetTime = _fTime - (Time.realtimeSinceStartup - m_fStartTime);
    }
  }

  #region Shut down
  /// <summary>
  /// Stop the currently loaded movie
  /// </summary>
  public void stop()
  {
    // Only raises the static flag; Update then notifies the handler and resets the plugin as if
    // the movie had ended.
    movieFinishedCallback();
  }

  /// <summary>
  /// Reset the plugin after a delay
  /// </summary>
  private void reset()
  {
    // Stops updatePlugin before the reset, so no more times are sent to a plugin that is being
    // released.
    StopAllCoroutines();
    StartCoroutine(resetAtEndOfFrame());
  }

  /// <summary>
  /// Reset the plugin after frame render.
  /// </summary>
  public IEnumerator resetAtEndOfFrame()
  {
    m_bMovieRunning = false;
    m_fOffsetTime = 0f;
    m_fStartTime = 0f;

    // Waits one frame, so the plugin is released a frame after the last render event was issued.
    yield return null;

    resetPlugin();
  }

  /// <summary>
  /// Reset the plugin and clear its callbacks
  /// </summary>
  public void resetPlugin()
  {
    if (m_bPluginInitialized)
    {
      //Tell Plugin to release resources
      RenderingPlugin.Reset();
      m_bPluginInitialized = false;
      m_bMovieRunning = false;
      s_bMovieFinishedCallback = false;
    }
    // Runs even when nothing was initialized, so OnDestroy always clears the native callbacks.
    RenderingPlugin.clearDelegates();
  }
  #endregion

  #region Coroutines
  /// <summary>
  /// Send subsequent timestamps to plugin.
  /// </summary>
  /// <returns></returns>
  private IEnumerator updatePlugin()
  {
    while (true)
    {
      if (m_bMovieRunning)
      {
        //Send orders to the plugin
        RenderingPlugin.SetTimeFromUnity(Time.realtimeSinceStartup + m_fOffsetTime);
        // While running, times are sent at most every 0.01 s of scaled time. Otherwise the loop
        // checks once per frame.
        yield return new WaitForSeconds(0.01f);
      }
      else
      {
        yield return null;
      }
    }
  }
  #endregion

  void Update()
  {
    // The flag and the callback object are static, so whichever MimiMovie updates first handles
    // the event for all instances.
    if (s_bMovieFinishedCallback)
    {
      s_bMovieFinishedCallback = false;
      //Notify the callback handler that this routine is complete
      if (s_goCallbackObject)
        s_goCallbackObject.SendMessage("mimiMovieFinished");
      reset();
      return;
    }

    //Send orders to the unique graphics events' Id
    if (m_bMovieRunning)
    {
      // Render event 23 is sent once per frame, only while the movie runs.
      GL.IssuePluginEvent(m_bMovieRunning ? 23 : 0);
    }
  }
}
