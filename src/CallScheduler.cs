/*
 * Runs callbacks at a Unix timestamp by starting a wait coroutine on a child object named after a
 * label, which is created on first use under this singleton. Clear cancels every pending call
 * under a label by stopping the coroutines on that child, so callers clear a label and then
 * reschedule the whole group.
 */
using log4net;
using UnityEngine;
using System.Collections;
using TalGameCommon.Game.Helpers;
using System;

public class CallScheduler : UKUnitySingletonManuallyCreated<CallScheduler> {
	private static readonly ILog log = LogManager.GetLogger(typeof(CallScheduler));


	public void Clear(string label) {
		if (log.IsDebugEnabled) {
			log.DebugFormat("call scheduler clear label={0}", label);
		}

		// A label that was never scheduled has no child, so clearing it does nothing.
		var t = transform.Find(label);
		if (t != null) {
			var h = t.GetComponent<CallSchedulerHelper>();
			h.StopAllCoroutines();
			h.QueuedCalls = 0;
		}
	}

	public void Schedule(string label, int unixTimestamp, Action call) {
		var now = TimeUtils.UnixTimestamp();

		if (log.IsDebugEnabled) {
			log.DebugFormat("call scheduler add now={0} ts={1} label={2}", now, unixTimestamp, label);
		}

		// Past timestamps are dropped, and a timestamp equal to now waits zero seconds.
		if (unixTimestamp < now || call == null) {
			return;
		}

		var t = transform.Find(label);

		// needs creation
		if (t == null) {
			var go = new GameObject(label);
			go.AddComponent<CallSchedulerHelper>();
			go.transform.SetParent(transform);
			t = go.transform;
		}

		var h = t.GetComponent<CallSchedulerHelper>();
		h.QueuedCalls++; // because it's not being decremented until action is being called

		var waiting = unixTimestamp - now;
		// The coroutine runs on the label's helper rather than on this singleton, so Clear can
		// stop it by label.
		h.StartCoroutine(CoWaitAndCall(waiting, call, h));

	}

	private IEnumerator CoWaitAndCall(int waitDurationInSec, Action call, CallSchedulerHelper h) {
		if (log.IsDebugEnabled) {
			log.DebugFormat("waiting for seconds={0}", waitDurationInSec);
		}

		yield return new WaitForSeconds(waitDurationInSec);

		// handover helper reference (because of clearing)
		if (h != null) {
			h.QueuedCalls--; // because it's now being executed
		}

		call();
	}
}
