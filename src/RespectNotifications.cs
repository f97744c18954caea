/*
 * Every CheckTimeout seconds, asks the server for the end of the respect phase and reschedules one
 * reminder per MinutesBefore entry under a shared label, replacing the earlier ones.
 */
using UnityEngine;
using TalGameCommon.Game.Helpers;
using TalGameCommon.Data;
using ExitGames.Client.Photon;
using log4net;
using PrilaRia;

public class RespectNotifications : MonoBehaviour {
	public float CheckTimeout;
	public string Text = "You have [MINUTES] minutes to give your respect to someone or a random recipient will be picked.";
	public int[] MinutesBefore = new int[] { 1, 2, 3, 4, 5, 30, 60 };

	private static readonly ILog log = LogManager.GetLogger(typeof(RespectNotifications));

	void Start() {
		InvokeRepeating("Request", CheckTimeout, CheckTimeout);
	}

	void Request() {
		if (log.IsInfoEnabled)
			log.Info("CHECK respect");

		if (InGameState.Instance == null)
			return;
		if (Game.Instance == null)
			return;
		if (CallScheduler.Instance == null)
			return;

		InGameState.Instance.DeferredSendRespectQueryGeneralInfo(Game.Instance).Done(delegate(OperationResponse r) {
			var ts = r.Payload<GeneralRespectInfo>().UnixTimestampEndOfRespectPhase;

			CallScheduler.Instance.Clear("respect_notification");
			foreach (var minutesB in MinutesBefore) {
				var localMin = minutesB; // needed for C# closure
				// The entry 5 fires 300 s before the phase ends, and Schedule drops any time that
				// is already past.
				CallScheduler.Instance.Schedule("respect_notification", ts - localMin * 60, () => {
					InGameState.Instance.DeferredSendRespectQueryGeneralInfo(Game.Instance).Done(delegate(OperationResponse r2) {
						// The server is queried again when the reminder fires, and the message is
						// sent only if donation is still possible at that point.
						if (r2.Payload<GeneralRespectInfo>().IsDonationPossible) {
							UKMessenger.Broadcast("ev.system_msg", TalGameCommon.Game.Helpers.StringUtil.ReplaceVariablesInString(Text, new object[]{
								"MINUTES", localMin
							}));
						}
					});
				});
			}
		});
	}
}
