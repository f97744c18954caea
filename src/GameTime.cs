/*
 * Holds the game clock taken from the server and extrapolates it between updates. SetTime records
 * a game time, the tick count and tick length at that moment, and a server Unix timestamp paired
 * with Unity's real time. The two properties derive current values from those records.
 */
using UnityEngine;

public class GameTime : UKUnitySingletonManuallyCreated<GameTime> {
	public int RelativeTicks;
	public int RelativeTicksOfTimeGame;
	public double TimeGame;
	public double TimeGameToServerTimeDeltaInSec;
	public string Status;
	/// <summary>
	/// Whole seconds of Unity real time since SetTime are added to the recorded timestamp; e.g. set
	/// at 1000 with 2.7 s elapsed gives 1002.
	/// </summary>
	public int ServerUnixTimestamp { get { return initialServerUnixTimestamp + Mathf.FloorToInt(Time.realtimeSinceStartup - initialServerUnixTimestampUnityTime); }}

	/// <summary>
	/// Ticks counted since SetTime times Delta, added to TimeGame; e.g. TimeGame 100, Delta 0.1 and
	/// 5 more ticks give 100.5.
	/// </summary>
	public double TimeGameOnTickStart { get { return (RelativeTicks - RelativeTicksOfTimeGame) * Delta + TimeGame; }}

	public float ForceTimeThreshold = 2;

	public double Delta;

	int initialServerUnixTimestamp = 0;
	float initialServerUnixTimestampUnityTime = 0;

	public void SetTime(double timeGame, double timeGameToServerTimeDeltaInSec, int relativeTicks, float delta, int serverUnixTimestamp) {
		TimeGame = timeGame;
		TimeGameToServerTimeDeltaInSec = timeGameToServerTimeDeltaInSec;
		RelativeTicks = relativeTicks;
		// Both tick fields get the same value, so the extrapolation starts from zero elapsed
		// ticks.
		RelativeTicksOfTimeGame = relativeTicks;
		Delta = delta;
		this.initialServerUnixTimestamp = serverUnixTimestamp;
		this.initialServerUnixTimestampUnityTime = Time.realtimeSinceStartup;
	}
}
