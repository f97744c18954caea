/*
 * Asks for a net promoter score when the player quits, at most once per LastDisplayedTimeout
 * seconds and only while the player has ignored it fewer than TimesIgnoredCap times. The first
 * quit attempt is cancelled and the popup canvas is shown; SendAndQuit records the answer or
 * counts an ignore, then quits after a delay. The display time and ignore count are kept in
 * PlayerPrefs.
 */
using log4net;
using UnityEngine.UI;
using UnityEngine;

public class NetPromoterScorePopup : MonoBehaviour {
	private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

	public int LastDisplayedTimeout = 604800; // 7 days
	public int TimestampLastDisplayed;
	public GameObject Canvas;
	public float QuitTimeout = 1f;
	bool allowQuitting = false;

	public int TimesIgnored;
	public int TimesIgnoredCap = 3;

	void Start() {
		// Missing keys read as 0, so on a first run the popup is due at once.
		TimestampLastDisplayed = PlayerPrefs.GetInt("nps_lastdisplayed");
		TimesIgnored = PlayerPrefs.GetInt("nps_timesignored");
	}

	void OnApplicationQuit() {
		if (log.IsInfoEnabled) {
			log.Info("application quit");
		}

		if (allowQuitting) {
			return;
		}

		// For example, with the cap at 3 and TimesIgnored already 3, no popup is shown and the
		// quit goes ahead.
		if (IsShowPopup()) {
			if (log.IsInfoEnabled) {
				log.Info("show popup");
			}
			Tracking.Track("/net_promoter_score/displayed");

			int currentTimestamp = TimeUtils.UnixTimestamp();
			PlayerPrefs.SetInt("nps_lastdisplayed", currentTimestamp);

			// Lets the next quit pass straight through instead of showing the popup again.
			allowQuitting = true;

			Application.CancelQuit();
			Canvas.SetActive(true);
		}
	}

	bool IsShowPopup() {
		return TimeUtils.UnixTimestamp() - TimestampLastDisplayed >= LastDisplayedTimeout && TimesIgnored < TimesIgnoredCap;
	}

	void ReallyQuit() {
		if (log.IsInfoEnabled) {
			log.Info("really quit");
		}
		Application.Quit();
	}

	/// <summary>
	/// Reads the label of the last toggle that is on. With none on it returns -1, and a label that
	/// is not an integer throws.
	/// </summary>
	int GetScore() {
		string score = "-1";

		Toggle[] toggles = gameObject.GetComponentsInChildren<Toggle>();
		foreach (Toggle toggle in toggles) {			
			if (toggle.isOn) {
				score = toggle.gameObject.GetComponentInChildren<Text>().text;
			}
		}

		return int.Parse(score);
	}

	public void SendAndQuit() {
		int score = GetScore();
		// Any real answer resets the ignore count; sending with nothing selected counts as one
		// more ignore.
		if (score >= 0) {
			if (log.IsInfoEnabled) {
				log.InfoFormat("send score {0}", score);
			}
			Tracking.Track(string.Format("/net_promoter_score/{0}", score));
			TimesIgnored = 0;
			PlayerPrefs.SetInt("nps_timesignored", 0);				
		} else {
			TimesIgnored++;
			PlayerPrefs.SetInt("nps_timesignored", TimesIgnored);
		}
		// Invoked by method name, so renaming ReallyQuit breaks the delayed quit.
		Invoke("ReallyQuit", QuitTimeout);
	}
}
