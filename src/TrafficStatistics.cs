/*
 * Estimates the size of each received Photon event and aggregates the sizes per event code, and
 * all codes are reset together every ResetTimeout seconds of real time. EnumPacketStats reports
 * each code's statistics along with bytes per second since the last reset.
 */
using log4net;
using System.Collections.Generic;
using TalGameCommon.Game.Helpers;
using ExitGames.Client.Photon;
using System;

public class TrafficStatistics {
	public float ResetTimeout = 10f;
	private float lastResetTime;
	private Dictionary<byte, UKMinMaxAvg> codeStatsMap = new Dictionary<byte, UKMinMaxAvg>();
	private static readonly ILog log = LogManager.GetLogger(typeof(TrafficStatistics));

	public void Track(EventData ev) {
		// The reset is lazy and happens on the first Track after the timeout, so the stats can
		// span longer than ResetTimeout.
		CheckForReset();

		// size
		int size = CalculatePacketSize(ev);

		if (!codeStatsMap.ContainsKey(ev.Code)) {
			codeStatsMap[ev.Code] = new UKMinMaxAvg(0);
		}

		codeStatsMap[ev.Code].Add(size);
	}

	private void CheckForReset() {
		if (UnityEngine.Time.realtimeSinceStartup - lastResetTime > ResetTimeout) {
			foreach (KeyValuePair<byte, UKMinMaxAvg> p in codeStatsMap) {
				p.Value.Reset();
			}

			lastResetTime = UnityEngine.Time.realtimeSinceStartup;
		}
	}

	private int CalculatePacketSize(EventData ev) {
		var result = 0;

		result += GetSizeOf(ev.Code);
		foreach (KeyValuePair<byte, object> p in (Dictionary<byte, object>)ev.Parameters) {
			result += GetSizeOf(p.Key);
			result += GetSizeOf(p.Value);
		}

		return result;
	}


	/// <summary>
	/// Each known scalar type counts its raw width plus one. Strings and byte arrays add two or
	/// four more plus their length, and int arrays add four more plus four bytes per element. For
	/// example, a code byte (2) plus a key byte (2) plus an int value (5) gives 9. Any other type
	/// counts 0.
	/// </summary>
	private int GetSizeOf(object o) {
		Type type = o.GetType();
		if (type == typeof(byte))
			return 2;
		if (type == typeof(bool))
			return 2;
		if (type == typeof(short))
			return 3;
		if (type == typeof(int))
			return 5;
		if (type == typeof(long))
			return 9;
		if (type == typeof(float))
			return 5;
		if (type == typeof(double))
			return 9;
		if (type == typeof(string))
			return 3 + (o as string).Length;
		if (type == typeof(byte[]))
			return 5 + (o as byte[]).Length;
		if (type == typeof(int[]))
			return 5 + sizeof(int) * (o as int[]).Length;

		if (log.IsWarnEnabled)
			log.WarnFormat("missing size calculation for type {0}", type);		

		return 0;
	}

	public IEnumerable<UKTuple<byte, UKMinMaxAvg, float>> EnumPacketStats() {
		foreach (KeyValuePair<byte, UKMinMaxAvg> p in codeStatsMap) {
			float timeDiff = UnityEngine.Time.realtimeSinceStartup - lastResetTime;
			// Divides Sum by the seconds since the reset, and zero elapsed time gives 0 instead of
			// a division by zero.
			float bps = timeDiff > 0? p.Value.Sum / timeDiff : 0;

			yield return new UKTuple<byte, UKMinMaxAvg, float>(p.Key, p.Value, bps);
		}
	}

}
