// Part of the engine stand-in: UnityEngine.Debug and LogType. Messages go to the console (stdout,
// errors and exceptions to stderr) and to Player.log where the engine on Linux writes it
// (~/.config/unity3d/<companyName>/<productName>/Player.log, begun anew by each run), and are
// handed to the core's Application.RaiseLog, which raises Application.logMessageReceived (for
// messages logged on the frame loop's thread, as the engine does). DrawLine draws nothing.
using System;
using System.IO;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        static readonly object consoleLock = new object();

        public static bool isDebugBuild {
            get { return true; }
        }

        public static void Log(object message) { Write(LogType.Log, Text(message), null, null); }
        public static void Log(object message, Object context) { Write(LogType.Log, Text(message), null, null); }
        public static void LogWarning(object message) { Write(LogType.Warning, Text(message), null, null); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, Text(message), null, null); }
        public static void LogError(object message) { Write(LogType.Error, Text(message), null, null); }
        public static void LogError(object message, Object context) { Write(LogType.Error, Text(message), null, null); }

        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args), null, null); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args), null, null); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args), null, null); }
        public static void LogErrorFormat(Object context, string format, params object[] args) { Write(LogType.Error, string.Format(format, args), null, null); }

        public static void LogException(Exception exception)
        {
            if (exception == null) {
                return;
            }
            Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.StackTrace ?? "", exception.ToString());
        }

        public static void LogException(Exception exception, Object context)
        {
            LogException(exception);
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        static string playerLogPath;
        static StreamWriter playerLog;

        /// <summary>
        /// Appends the line to the Player.log of the home folder, company and product (read for
        /// each line); the first line written to a path begins that file anew. Called under
        /// consoleLock; a log that can't be written is left out.
        /// </summary>
        static void WritePlayerLog(string line)
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", Application.companyName, Application.productName, "Player.log");
            try {
                if (path != playerLogPath) {
                    playerLogPath = path;
                    if (playerLog != null) {
                        playerLog.Dispose();
                        playerLog = null;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    playerLog = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
                }
                if (playerLog != null) {
                    playerLog.WriteLine(line);
                }
            } catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) {
                playerLog = null;
            }
        }

        [ThreadStatic]
        static bool inHandler;

        /// <summary>The frame loop's thread (set each frame by Input.NextFrame); 0 before the first frame.</summary>
        internal static volatile int MainThreadId;

        static void Write(LogType type, string text, string stackTrace, string consoleText)
        {
            bool toError = type == LogType.Error || type == LogType.Exception || type == LogType.Assert;
            lock (consoleLock) {
                if (toError) {
                    Console.Error.WriteLine(consoleText ?? text);
                } else {
                    Console.Out.WriteLine(consoleText ?? text);
                }
                WritePlayerLog(consoleText ?? text);
            }
            if (inHandler) {
                return;    // a log handler that logs does not hear itself again
            }
            int main = MainThreadId;
            if (main != 0 && main != Environment.CurrentManagedThreadId) {
                return;    // as in the engine, logMessageReceived hears the main thread only
            }
            inHandler = true;
            try {
                Application.RaiseLog(text, stackTrace ?? (toError ? Environment.StackTrace : ""), type);
            } catch (Exception e) {
                lock (consoleLock) {
                    Console.Error.WriteLine("log handler failed: " + e);
                }
            } finally {
                inHandler = false;
            }
        }
    }
}
