using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Saves what the screen shows as a PNG file named after the local time, e.g.
/// "screenshot_2016-05-04_21-30-15.png"; a second shot in the same second gets "_2", "_3", ...
/// </summary>
public static class UKScreenshot
{
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(UKScreenshot));

    /// <summary>
    /// Captures the screen into a new file in folder (created when missing) and returns the file's
    /// path, or null when it could not be written.
    /// </summary>
    public static string TakeAndStoreIntoFolder(string folder)
    {
        var tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        try
        {
            tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            tex.Apply();

            Directory.CreateDirectory(folder);
            var name = string.Format("screenshot_{0:yyyy-MM-dd_HH-mm-ss}", DateTime.Now);
            var path = Path.Combine(folder, name + ".png");
            for (int i = 2; File.Exists(path); i++)
            {
                path = Path.Combine(folder, string.Format("{0}_{1}.png", name, i));
            }
            File.WriteAllBytes(path, tex.EncodeToPNG());
            log.InfoFormat("screenshot saved to {0}", path);
            return path;
        }
        catch (Exception e)
        {
            log.Error("failed to save screenshot", e);
            return null;
        }
        finally
        {
            UnityEngine.Object.Destroy(tex);
        }
    }
}
