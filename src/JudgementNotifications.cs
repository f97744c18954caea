/*
 * Every CheckTimeout seconds, reads the clan's next judgement time and reschedules one system
 * message per MinutesBefore entry under a shared label, replacing the earlier ones. When a message
 * fires, it reads the valley safety flag again and picks the safe or the unsafe text.
 */
using PrilaRia;
using UnityEngine;
using TalGameCommon.Game.Helpers;
using TalGameCommon.Data.Scripting;
using log4net;

public class JudgementNotifications : MonoBehaviour {
	public string TextSafe = "[DURATION] until the Jailors attack. Our defense seems solid.";
	public string TextNotSafe = "[DURATION] until the Jailors attack. Appropriate defenses have not yet been donated!";
	public int[] MinutesBefore = new int[] { 4320, 1440, 240, 10 }; // 3 days, 1 day, 4 hours, 10 mins
	public float CheckTimeout = 600; // 10 mins

	private static readonly ILog log = LogManager.GetLogger(typeof(JudgementNotifications));

	void Start() {
		InvokeRepeating("Request", CheckTimeout, CheckTimeout);
	}

	void Request() {
		if (log.IsInfoEnabled)
			log.Info("CHECK judgement");

		if (DataServiceDataStore.Instance == null)
			return;
		if (CallScheduler.Instance == null)
			return;

		DataServiceDataStore.Instance.GetValue(
			"clan", 
			"judgement.next_judgement_game_timestamp").Done(delegate(Value vTimestamp) {

			// The target game time minus the extrapolated local game time, floored to whole
			// seconds, is added to the local Unix clock. For a judgement 7200 s ahead, the 4320,
			// 1440 and 240 entries fall in the past and Schedule drops them, so only the 10-minute
			// warning runs, 600 s before the judgement.
			var diffInSecs = Mathf.FloorToInt((float)(vTimestamp.AsFloat() - Game.Instance.GameTimeLocalExtrapolated));
			var ts = TimeUtils.UnixTimestamp() + diffInSecs;

			CallScheduler.Instance.Clear("judgement_notification");; // first clear
			foreach (var minutesB in MinutesBefore) {
				var localMin = minutesB; // needed for C# closure
				CallScheduler.Instance.Schedule("judgement_notification", ts - localMin * 60, () => {
					DataServiceDataStore.Instance.GetValue(
						"clan",
						"judgement.valley_is_safe").Done(delegate(Value vSafe) {
							
							var safe = vSafe.AsBoolean();
							UKMessenger.Broadcast("ev.system_msg", TalGameCommon.Game.Helpers.StringUtil.ReplaceVariablesInString(safe? TextSafe : TextNotSafe, new object[]{
								"DURATION", Nicefy(localMin)
							}));
						});
				});
			}
		});
	}

	/// <summary>
	/// 4320 gives "3 days". 1440 is not above 1440 and gives "24 hours", 240 gives "4 hours" and 10
	/// gives "10 minutes".
	/// </summary>
	private string Nicefy(int mins) {
		if (mins > 1440)
			return string.Format("{0} days", mins / 60 / 24);
		if (mins > 60)
			return string.Format("{0} hours", mins / 60);
		return string.Format("{0} minutes", mins);
	}
}
