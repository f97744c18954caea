using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// Import functions from native DLL.
/// </summary>
public class RenderingPlugin
{
  public delegate void Callback_String(string _str);
  public delegate void Callback_Void();

  /// <summary>
  /// Static fields keep the delegates reachable, so the garbage collector does not free them while
  /// native code still holds their pointers.
  /// </summary>
  private static Callback_Void s_cbv_movieFin;
  private static Callback_String s_cbs_debugLog;

  #region DLL imports
  [DllImport("RenderingPlugin")]
  public static extern void DebugLog(string _msg, bool _bToFile = true);

  [DllImport("RenderingPlugin")]
  public static extern void Reset();

  [DllImport("RenderingPlugin")]
  public static extern void ClearCallbacks();

  [DllImport("RenderingPlugin")]
  private static extern void Setup(string _strMoviePath, float fTime, Callback_Void _cbMovieFin, Callback_String _cbDebugLog);

  [DllImport("RenderingPlugin")]
  public static extern void SetTimeFromUnity(float t);

  [DllImport("RenderingPlugin")]
  public static extern void SetTextureFromUnity(System.IntPtr texture);

  [DllImport("RenderingPlugin")]
  public static extern int GetVideoWidth();

  [DllImport("RenderingPlugin")]
  public static extern int GetVideoHeight();
  #endregion

  #region Public functions

  /// <summary>
  /// Point native code at movie file to play.
  /// </summary>
  /// <param name="_strMoviePath">Absolute path to movie file.</param>
  /// <param name="_cbMovieFin">Callback on movie finished playing.</param>
  /// <param name="_cbDebugLog">Callback on debug log output.</param>
  public static void SetupPlugin(string _strMoviePath, Callback_Void _cbMovieFin, Callback_String _cbDebugLog = null)
  {
    //Create proper delegates and point them to chosen callback functions.
    s_cbv_movieFin = new Callback_Void(_cbMovieFin);
    // A null debug callback falls back to defaultLogCallback, so the plugin always has a logger.
    if (_cbDebugLog == null)
    {
      s_cbs_debugLog = new Callback_String(defaultLogCallback);
    }
    else
    {
      s_cbs_debugLog = new Callback_String(_cbDebugLog);
    }
    // The current real time is passed so the plugin starts from the same clock that
    // SetTimeFromUnity uses later.
    Setup(_strMoviePath, Time.realtimeSinceStartup, s_cbv_movieFin, s_cbs_debugLog);
  }

  /// <summary>
  /// Log messages to Unity debug console.
  /// </summary>
  /// <param name="_msg"></param>
  private static void defaultLogCallback(string _msg)
  {
    Debug.Log("FROM PLUGIN: \n" + _msg);
  }

  /// <summary>
  /// Remove callbacks in plugin and clear delegates
  /// </summary>
  public static void clearDelegates()
  {
    // Native callbacks are removed first, and only then are the delegates released, so native code
    // never calls a collected delegate.
    ClearCallbacks();
    s_cbv_movieFin = null;
    s_cbs_debugLog = null;
  }
  #endregion
}
