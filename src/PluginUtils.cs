/*
 * Appends the application's Plugins folder, written with platform separators, to this process's
 * PATH.
 */
using System;
using System.IO;
using UnityEngine;

public class PluginUtils
{
    public static void ResolvePath()
    {
        var path = Environment.GetEnvironmentVariable(
            "PATH", EnvironmentVariableTarget.Process);

        var libFolder = Application.dataPath + "/Plugins";

        libFolder = libFolder.Replace("/", Path.DirectorySeparatorChar.ToString());

        // A substring test keeps repeated calls from adding the folder again.
        if (!path.Contains(libFolder))
        {
            Environment.SetEnvironmentVariable(
                "PATH",
                path + Path.PathSeparator + libFolder, EnvironmentVariableTarget.Process);
        }
    }
}
