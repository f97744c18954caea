/*
 * In builds that are not live, loads SceneBot when the "-bot" flag is present or IgnoreBotCmdFlag
 * is set. In every other case, live builds included, it deactivates its own object.
 */
using System;
using TalGame.Common;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BotCheck : MonoBehaviour
{
	static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(BotCheck));

	/// <summary>
	/// Forces the bot scene even without the command-line flag, but never in live builds.
	/// </summary>
	public bool IgnoreBotCmdFlag;

	public string SceneBot;

	void Start()
	{
		if (BuildInfo.IsLive())
		{
			log.Info("no bot in live mode");
			gameObject.SetActive(false);
			return;
		}

		var commandLineArgs = System.Environment.GetCommandLineArgs();
		if (IgnoreBotCmdFlag || UKCommandLineHelper.HasParameter(commandLineArgs, "-bot"))
		{
			SceneManager.LoadScene(SceneBot);
			return;
		}

		log.Info("no -bot flag");
		gameObject.SetActive(false);
	}
}
