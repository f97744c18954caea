/*
 * Configures log4net so that every event at or above a chosen level goes both to the Unity console
 * and, over UDP, to a remote log host, with each line prefixed by the build ID. The persistent
 * singleton runs Setup in Awake. Start then logs the build version and forwards any stored crash
 * report. While enabled, Unity exception messages are relayed into log4net as errors.
 */
using UnityEngine;
using System.Linq;
using System;
using System.Net;
using System.Net.Sockets;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Config;
using TalGame.Common;

public class Log4NetManager : UKUnitySingletonPersistent<Log4NetManager> {
  private static readonly ILog log = LogManager.GetLogger(typeof(Log4NetManager));

  public enum UnityLogLevel {
    DEBUG,
    INFO,
    WARN,
    ERROR
  };

  /// <summary>
  /// Any value not listed falls back to Debug, the most verbose threshold.
  /// </summary>
  private static log4net.Core.Level UnityLogLevel2Level(UnityLogLevel l) {
    switch(l) {
      case UnityLogLevel.DEBUG:
        return log4net.Core.Level.Debug;
      case UnityLogLevel.INFO:
        return log4net.Core.Level.Info;
      case UnityLogLevel.WARN:
        return log4net.Core.Level.Warn;
      case UnityLogLevel.ERROR:
        return log4net.Core.Level.Error;
      default:
        return log4net.Core.Level.Debug;
    }
  }

  public UnityLogLevel Level = UnityLogLevel.INFO;
  public string Format = "%date %-5level [%type]: %message%newline";

  private void Setup() {
    // The command-line flag overrides the inspector-set Level before both appender thresholds are
    // derived from it.
    if (UKCommandLineHelper.HasParameter(Environment.GetCommandLineArgs(), "--debug")) {
      Level = UnityLogLevel.DEBUG;
    }

    var format = "ID" + BuildInfo.ID + " " + Format;

    var unityAppender     = new UnityAppender();
    unityAppender.Layout  = new PatternLayout(format);
    unityAppender.Threshold = UnityLogLevel2Level(Level);
    unityAppender.ActivateOptions();

    var udpAppender = new UdpAppender();
    udpAppender.Layout = new PatternLayout(format);
    udpAppender.Threshold = UnityLogLevel2Level(Level);
    udpAppender.RemotePort = 12001;

#pragma warning disable 0618
    // Resolved once at startup; First throws if no address comes back. LOG_HOST overrides the
    // host, as the other settings' environment variables do.
    var logHost = "log.gamestudio.example";
    ClientConfig.ReadEnv("LOG_HOST", (s) => { logHost = s; });
    var hostEntry = Dns.GetHostEntry(logHost);
#pragma warning restore 0618
    // If the name resolves to several addresses, only the one the resolver lists first is used.
    udpAppender.RemoteAddress = hostEntry.AddressList.First();

    udpAppender.ActivateOptions();

    // Attaches both appenders to the root logger, so events from every logger, including this
    // class's, reach them.
    BasicConfigurator.Configure(unityAppender, udpAppender);
  }

  void OnEnable() {
    Application.logMessageReceived += HandleLog;
  }

  void OnDisable() {
    Application.logMessageReceived -= HandleLog;
  }

    private void HandleLog(string logString, string stackTrace, LogType type) {
        // Only Exception is relayed. UnityAppender re-emits errors through Debug.LogError, which
        // arrives as LogType.Error, so relayed events never loop back here.
        if (type == LogType.Exception) {
            // For example, a 1200-character trace becomes its first 500 characters plus "...", 503
            // in all.
            if (stackTrace.Length > 500) {
                stackTrace = stackTrace.Substring(0, 500) + "...";
            }
            if (log.IsErrorEnabled) {
                log.ErrorFormat("Exception {0} at {1}", logString, stackTrace);
            }
        }
    }

    public override void Awake() {
    base.Awake();
    Setup();
  }

  void Start() {
    log.InfoFormat("BUILDVERSION {0}", BuildInfo.Text());
    SendCrashReportsAsErrorLogs();
  }

  private void SendCrashReportsAsErrorLogs() {
    if (CrashReport.lastReport != null) {
      log.ErrorFormat("CRASHREPORT time={0} text={1}", CrashReport.lastReport.time, CrashReport.lastReport.text);
      // Only the latest report is logged, but all stored reports are removed, so none is resent
      // next launch.
      CrashReport.RemoveAll();
    }
  }
}


/// <summary>
/// Maps log4net level names onto Unity's three console calls. INFO, DEBUG and any unlisted level
/// fall through to Debug.Log.
/// </summary>
internal class UnityAppender : AppenderSkeleton {
  protected override void Append(LoggingEvent loggingEvent) {
    switch(loggingEvent.Level.Name) {
      case "ERROR":
      case "FATAL":
      case "EMERGENCY":
      case "SEVERE":
        Debug.LogError(RenderLoggingEvent(loggingEvent));
        break;
      case "WARN":
        Debug.LogWarning(RenderLoggingEvent(loggingEvent));
        break;
      default:
        Debug.Log(RenderLoggingEvent(loggingEvent));
        break;
    }
  }
}
