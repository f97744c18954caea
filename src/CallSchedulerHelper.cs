/*
 * Per-label child component that hosts scheduled coroutines and counts the calls still pending.
 */
using UnityEngine;

public class CallSchedulerHelper : MonoBehaviour {
	public int QueuedCalls;
}
