/*
 * Builds user feedback as a form and posts it to the configured feedback URL, optionally with a
 * screenshot and a gzipped player log. Screenshot capture and posting run as coroutines on a
 * MonoBehaviour the caller supplies, and they share the static LastScreenshotJpg and
 * LastScreenshotTex. TakeScreenshot must finish before DoPostFeedback for the image to be
 * attached. CoPost frees the screenshot after every post, whether it succeeded or not. The body
 * carries the user text, build info, a system report and any key-value pairs set through
 * SetAdditionalValue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TalGame.Common;
using UnityEngine;
using log4net;
using UnityEngine.Networking;
using Unity.IO.Compression;

public static class PostFeedback
{
  /// <summary>
  /// JPG bytes of the latest capture; null until a capture succeeds, and null again after
  /// FreeScreenshot.
  /// </summary>
  public static byte[] LastScreenshotJpg = null;

  public static Texture2D LastScreenshotTex = null;

  /// <summary>
  /// Drops the JPG bytes and destroys the texture so its memory is released; it works even when
  /// nothing is held.
  /// </summary>
  public static void FreeScreenshot()
  {
    LastScreenshotJpg = null;
    if (LastScreenshotTex != null)
    {
      UnityEngine.Object.Destroy(LastScreenshotTex);
    }
    LastScreenshotTex = null;
  }

  public static void TakeScreenshot(MonoBehaviour coroutineContext, Action okCallback, Action errorCallback)
  {
    coroutineContext.StartCoroutine(CoTakeScreenshot(okCallback, errorCallback));
  }

  static IEnumerator CoTakeScreenshot(Action okCallback, Action errorCallback)
  {
    // Any previous capture is released first, so only one screenshot is held at a time.
    FreeScreenshot();

    LastScreenshotTex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);

    // Reading pixels after the frame ends captures the fully rendered frame at screen size.
    yield return new WaitForEndOfFrame();

    var isOk = false;
    var isError = false;
    // isOk and isError never both end up true: an exception or a null JPG sets isError, otherwise
    // isOk is set.
    try
    {
      LastScreenshotTex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
      LastScreenshotTex.Apply();
      LastScreenshotJpg = LastScreenshotTex.EncodeToJPG();

      if (LastScreenshotJpg != null)
      {
        isOk = true;
      }
      else
      {
        isError = true;
      }
    }
    catch
    {
      isError = true;
    }

    // is neccessary since otherwise there will be a Screen.width exception when you call this method
    // as response to a onModal callback. no idea why this is neccessary or how the hell this is working...
    yield return new WaitForSeconds(1);
    if (okCallback != null && isOk)
      okCallback();
    if (errorCallback != null && isError)
      errorCallback();
  }

  public static string GetSystemInfo()
  {
    // Thirty placeholders, {0} to {29}, are filled by the arguments below in the same order; a new
    // line needs its argument at the matching position.
    return string.Format(
      "platform: {0}\n"
      + "os: {1}\n"
      + "processor: {2}x{3}\n"
      + "mem: sys {4} gfx {5}\n"
      + "gfx: {6} | {7} | {8} | {9} | {10}\n"
      + "shader: {11}\n"
      + "render texture: {12}\n"
      + "image effects: {13}\n"
      + "pixel fillrate: {14}\n"
      + "shadows: {15}\n"
      + "render targets: {16}\n"
      + "device: {17} | {18} | {19} | {20}\n"
      + "accelerometer: {21}\n"
      + "gyro: {22}\n"
      + "location service: {23}\n"
      + "vibration: {24}\n"
      + "screen: {25}x{26} {27} dpi\n"
      + "quality: {28}\n"
      + "{29}\n",
        
      // platform
        Application.platform,
        
      // os
        SystemInfo.operatingSystem,
        
      // processor
        SystemInfo.processorCount,
        SystemInfo.processorType,
        
      // mem
        SystemInfo.systemMemorySize,
        SystemInfo.systemMemorySize,
        
      // gfx
        SystemInfo.graphicsDeviceName,
        SystemInfo.graphicsDeviceVendor,
        SystemInfo.graphicsDeviceVersion,
        SystemInfo.graphicsDeviceID,
        SystemInfo.graphicsDeviceVendorID,
        
      // shader
        SystemInfo.graphicsShaderLevel,
        
      // rt
        SystemInfo.supportsRenderTextures,
        
      // image effects
        SystemInfo.supportsImageEffects,
        
      // pixel fillrate
        "",
        
      // shadows
        SystemInfo.supportsShadows,
        
      // render targets
        SystemInfo.supportedRenderTargetCount,
        
      // device
        SystemInfo.deviceName,
        SystemInfo.deviceModel,
        SystemInfo.deviceType,
        SystemInfo.deviceUniqueIdentifier,
        
      // accelerometer
        SystemInfo.supportsAccelerometer,
        SystemInfo.supportsGyroscope,
        SystemInfo.supportsLocationService,
        SystemInfo.supportsVibration,
        
      // window
        Screen.width,
        Screen.height,
        Screen.dpi,
        QualitySettings.GetQualityLevel(),
        GetAdditionalInfos()
      );
  }

  /// <summary>
  /// Shared by all callers; its pairs are added to every system report until they are cleared.
  /// </summary>
  public static Dictionary<string, string> additionalInfos = new Dictionary<string, string>();

  private static string GetAdditionalInfos()
  {
    var ret = new StringBuilder();
    foreach (var additionalInfo in additionalInfos)
    {
      // One line per pair, in dictionary enumeration order; for example key level with value 3
      // gives "level: 3".
      ret.AppendFormat("{0}: {1}\n", additionalInfo.Key, additionalInfo.Value);
    }
    return ret.ToString();
  }

  public static void DoPostFeedback(
      string subject,
      string text,
      string email,
      bool includeScreenshot,
      MonoBehaviour coroutineContext,
      Action okCallback,
      Action errorCallback)
  {
    coroutineContext.StartCoroutine(
      CoPostFeedback(
        subject,
        text,
        email,
        includeScreenshot,
        coroutineContext,
        okCallback,
        errorCallback));
  }

  public static void SetAdditionalValue(string key, string value)
  {
    // Null keys are ignored, and a repeated key overwrites the earlier value.
    if (key != null)
    {
      additionalInfos[key] = value;
    }
  }

  public static void ClearAdditionalValues()
  {
    additionalInfos.Clear();
  }

  public static IEnumerator CoPostFeedback(
    string subject,
    string text,
    string email,
    bool includeScreenshot,
    MonoBehaviour coroutineContext,
    Action okCallback,
    Action errorCallback
  )
  {
    var system = GetSystemInfo();
    var form = new WWWForm();
    form.AddField("subject", subject);
    // The email field is sent only when one is given.
    if (!string.IsNullOrEmpty(email))
      form.AddField("email", email);
    form.AddField("body", string.Format(
      "\n{0}\n"
      + "-----------------------\n"
      + "build: {1}\n"
      + "{2}\n",
      text,
      BuildInfo.Text(),
      system
    ));

    // The log file is attached only along with a screenshot; if finding or reading it fails, the
    // error is logged and the post goes on without it.
    if (includeScreenshot && LastScreenshotJpg != null)
    {
      form.AddBinaryData("screenshot", LastScreenshotJpg, "screenShot.jpg", "image/jpg");
     
      try
      {
        var logFile = TryToGetPlayerLogPath();
        if (!string.IsNullOrEmpty(logFile))
        {
          form.AddBinaryData("log", ReadAndCompressLogFile(logFile), "player.log.gz", "application/gzipped");
        }
      }
      catch (Exception e)
      {
        Debug.LogException(e);
      }
    }

    var data = form.data;
    var headers = form.headers;
    var url = UKUnitySingletonManuallyCreated<ClientConfig>.Instance.FeedbackUrl;

    // The session header is added only when the session id is non-empty.
    if (!string.IsNullOrEmpty(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId))
      headers["X-Session-Id"] = UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId;
    log.InfoFormat("post feedback to {0}", url);
    var www = new WWW(url, data, headers);

    // Waiting on CoPost means this coroutine ends only after the request finishes and its result
    // has been handled.
    yield return coroutineContext.StartCoroutine(CoPost(www, okCallback, errorCallback));
  }

  // HACK: for OSX which doesn't have a "Player.log" in "System.Environment.GetEnvironmentVariable("APPDATA")" 
  public static string TryToGetPlayerLogPath()
  {
    try
    {
      // Candidates are checked in list order and the first existing file wins; the relative entry
      // is resolved against the working directory.
      var possibleLogFiles = new List<string>();

      var username = Environment.UserName;
      var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
      var productName = Application.productName; // "{company}/{productname}";
      var companyName = Application.companyName;
      possibleLogFiles.Add(home + "/.config/unity3d/" + companyName + "/" + productName + "/Player.log");

      possibleLogFiles.Add(productName + "_Data\\output_log.txt");

      possibleLogFiles.Add(home + "/Library/Logs/Unity/Player.log");
      possibleLogFiles.Add(home + "/Library/Logs/Unity/Editor.log");
      possibleLogFiles.Add("C:\\Documents and Settings\\" + username + "\\Local Setting\\Application Data_\\Unity\\Editor\\Editor.log");
      //For windows
      possibleLogFiles.Add("C:\\Users\\" + username + "\\AppData\\Local\\Unity\\Editor\\Editor.log");

      foreach (var possibleLogFile in possibleLogFiles)
      {
        Debug.Log(possibleLogFile);
        if (System.IO.File.Exists(possibleLogFile))
        {
          Debug.LogWarning(possibleLogFile);
          return possibleLogFile;
        }
      }
      // Returns null when no candidate exists or when any step throws.
      return null;
    }
    catch (Exception e)
    {
      Debug.LogException(e);
      return null;
    }
  }

  public static byte[] ReadLogFile(string path)
  {
    using (var buffer = new System.IO.MemoryStream())
    {
      // FileShare.ReadWrite lets the file be opened while another process still has it open for
      // writing.
      using (var input = System.IO.File.Open(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
      {
        UKIO.StreamCopyTo(input, buffer, 512);
        return buffer.ToArray();
      }
    }
  }

  /// <summary>
  /// Reads the whole file into memory and returns it gzip-compressed.
  /// </summary>
  public static byte[] ReadAndCompressLogFile(string path)
  {
    var data = ReadLogFile(path);
    using (var compressedData = new System.IO.MemoryStream())
    {
      using (var s = new GZipStream(compressedData, CompressionMode.Compress, false))
      {
        s.Write(data, 0, data.Length);
        s.Flush();
        s.Close();
        s.Dispose();
        compressedData.Flush();
        // Read after the gzip stream is closed, so the compressed output is complete;
        // MemoryStream.ToArray still works on a closed stream.
        var ret = compressedData.ToArray();
        compressedData.Close();
        return ret;
      }
    }
  }
  
  private static readonly ILog log = LogManager.GetLogger(typeof(PostFeedback));

  private static IEnumerator CoPost(WWW www, Action okCallback, Action errorCallback)
  {
    // Yielding the WWW suspends the coroutine until the request completes.
    yield return www;

    // A transport error takes priority; otherwise any body other than OK or "OK" in quotes counts
    // as a failure, while a null body counts as success.
    string error = null;
    if (www.error != null)
    {
      error = www.error;
    }
    else if (www.text != null && www.text != "OK" && www.text != "\"OK\"")
    {
      error = www.text;
    }

    if (error != null)
    {
      log.ErrorFormat("error posting feedback: {0}", error);
      if (errorCallback != null)
      {
        errorCallback();
      }
    }
    else
    {
      log.Info("posting feedback successful");
      if (okCallback != null)
      {
        okCallback();
      }
    }

    // Runs on success and failure alike, so each new post needs a fresh screenshot.
    FreeScreenshot();
  }
}
