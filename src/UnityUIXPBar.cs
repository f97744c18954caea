/*
 * Updates the HUD bar's level texts when the local player's level changes. Every
 * StatsRefreshTimeout seconds it also refreshes ping and FPS texts, their icon colors and the
 * clock.
 */
using System;
using TalGameCommon.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnityUIXPBar : MonoBehaviour
{
	public UnityUIGameInterface Binding;
	public TextMeshProUGUI CurrentLevelText;
	public TextMeshProUGUI NextLevelText;
	public TextMeshProUGUI PingText;
	public TextMeshProUGUI FPSText;
	public TextMeshProUGUI TimeText;
	public Image PingIcon;
	public Image FPSIcon;
	public string TimeFormat = "{0}:{1}";
	public Color FastColor = Color.green;
	public Color ModerateColor = Color.yellow;
	public Color SlowColor = Color.red;
	public int FastPing = 50;
	public int SlowPing = 100;
	public int FastFPS = 50;
	public int SlowFPS = 25;
	public float StatsRefreshTimeout = 0.5f;

	/// <summary>
	/// The value -1 makes the next Update rewrite the level texts; a language change resets it so
	/// they are translated again.
	/// </summary>
	public int lastLevel = -1;

	// Use this for initialization
	void Start()
	{
		// The first refresh comes after one timeout, not at Start.
		InvokeRepeating("UpdateStatsAndTime", StatsRefreshTimeout, StatsRefreshTimeout);
		UKMessenger.AddListener<string>("translation.language", gameObject,
			(lang) => { lastLevel = -1; });
	}

	private void UpdateStatsAndTime()
	{
		GameStatsManager gameStats = UKUnitySingletonManuallyCreated<GameStatsManager>.Instance;
		if (gameStats != null)
		{
			UnityUIHelper.SetTextFormat(PingText, Tr._("HUD.PING", (int)gameStats.Ping));
			UnityUIHelper.SetTextFormat(FPSText, Tr._("HUD.FPS", (int)gameStats.AvgFps));

			// Ping below FastPing is fast and below SlowPing moderate, otherwise slow; FPS
			// compares the other way with strict greater-than, so an FPS of exactly 50 with the
			// defaults is moderate.
			UnityUIHelper.SetColor(PingIcon, gameStats.Ping < FastPing ? FastColor : gameStats.Ping < SlowPing ? ModerateColor : SlowColor);
			UnityUIHelper.SetColor(FPSIcon, gameStats.AvgFps > FastFPS ? FastColor : gameStats.AvgFps > SlowFPS ? ModerateColor : SlowColor);
		}

		DateTime dateTime = DateTime.Now;
		// Hour and minute are zero-padded, so 9:05 shows as 09:05 with the default format.
		UnityUIHelper.SetText(TimeText, string.Format(TimeFormat, dateTime.Hour.ToString("00"), dateTime.Minute.ToString("00")));
	}

	void Update()
	{
		if (lastLevel != Binding.LocalPlayer.Level)
		{
			lastLevel = Binding.LocalPlayer.Level;

			// Player Level
			UnityUIHelper.SetTextFormat(CurrentLevelText, Tr._("HUD.CURRENT_LVL", Binding.LocalPlayer.Level));
			UnityUIHelper.SetTextFormat(NextLevelText, Tr._("HUD.NEXT_LVL", Binding.LocalPlayer.Level + 1));
		}
	}
}
