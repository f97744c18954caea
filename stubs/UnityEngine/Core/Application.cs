// Stand-in for UnityEngine.Application: paths the start sets, Quit/CancelQuit for the frame loop,
// OpenURL (recorded, nothing is opened) and the log hook behind logMessageReceived.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static bool quitCancelled;

        /// <summary>Set by Quit; PlayerLoop.Run stops on it.</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>Every URL handed to OpenURL, newest last.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        public static string dataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Data");
        static string persistentPath = Path.Combine(Path.GetTempPath(), "client-persistent");

        /// <summary>A folder that exists, as the engine guarantees.</summary>
        public static string persistentDataPath {
            get {
                Directory.CreateDirectory(persistentPath);
                return persistentPath;
            }
            set { persistentPath = value; }
        }
        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Data", "StreamingAssets");
        public static string productName { get; set; } = "Client";
        public static string companyName { get; set; } = "Company";
        public static string unityVersion { get; set; } = "5.6.0f3";
        public static bool isEditor { get; set; }
        public static bool isPlaying { get; set; } = true;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            var handler = logMessageReceived;
            if (handler != null) {
                handler(condition, stackTrace, type);
            }
        }

        /// <summary>Asks every behaviour's OnApplicationQuit; unless one calls CancelQuit, the frame loop stops.</summary>
        public static void Quit()
        {
            quitCancelled = false;
            PlayerLoop.SendToAll("OnApplicationQuit");
            if (!quitCancelled) {
                QuitRequested = true;
            }
        }

        public static void CancelQuit()
        {
            quitCancelled = true;
        }

        public static void OpenURL(string url)
        {
            OpenedUrls.Add(url);
            Debug.Log("OpenURL " + url);
        }
    }
}
