/*
 * Singleton sink for Game's log calls and connection notifications, writing them to log4net.
 * Errors also raise a popup through UKMessenger. A disconnect caused by the server's user limit
 * shows a translated popup and ends the session.
 */
using ExitGames.Client.Photon;
using System;
using TalGame.Common;
using UnityEngine;

namespace PrilaRia
{
	public class GameListener : UKUnitySingletonManuallyCreated<GameListener>
	{
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(GameListener));

		private void Start()
		{
		}

		/// <summary>
		/// Always false, so Game never builds its packet dumps or debug lines.
		/// </summary>
		public bool IsDebugLogEnabled
		{
			get { return false; }
		}

		public void LogDebug(Game game, string message)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug(message);
			}
		}

		public void LogError(Game game, string message)
		{
			if (log.IsErrorEnabled)
			{
				log.Error(message);
			}
			// The popup is shown even when error logging is off.
			UKMessenger.Broadcast("popup.show", message);
		}

		public void LogError(Game game, Exception exception)
		{
			// A null message or stack trace becomes empty in the log line, while the popup shows
			// the full ToString.
			var message = exception.Message != null ? exception.Message : "";
			var stackTrace = exception.StackTrace != null ? exception.StackTrace : "";
			if (log.IsErrorEnabled)
			{
				log.Error(message + stackTrace);
			}
			UKMessenger.Broadcast("popup.show", exception.ToString());
		}

		public void LogInfo(Game game, string message)
		{
			if (log.IsInfoEnabled)
			{
				log.Info(message);
			}
		}

		public void LogWarn(Game game, string message)
		{
			if (log.IsWarnEnabled)
			{
				log.Warn(message);
			}
		}

		public void OnConnect(Game game)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("connected");
			}
		}

		public void OnDisconnect(Game game, StatusCode returnCode)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("Disconnected: " + returnCode);
			}
			if (returnCode == StatusCode.DisconnectByServerUserLimit)
			{
				UKMessenger.Broadcast("popup.show", TalGameCommon.Utils.Tr._("The servers connection limit is reached. Please try again later or use another server."));
				// Ends the session only when a Session singleton exists.
				if (Session.Instance != null)
				{
					Session.Instance.Disconnect();
				}
			}
		}
	}
}
