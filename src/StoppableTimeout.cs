/*
 * Measures a timeout in Unity game time from the moment of construction. Stop or Cancel can end it
 * early, but it always counts as running until the enforced minimum duration has passed.
 */
using UnityEngine;

public class StoppableTimeout {
	bool isCanceled;
	bool isStopped;
	float? endTime;
	float? enforcedMinTime;
	public StoppableTimeout(float duration, float enforcedMinDuration = 0.0f)
	{
        var startTime = Time.time;
		endTime = startTime + duration;
		enforcedMinTime = startTime + enforcedMinDuration;
	}

	public void Stop() { this.isStopped = true; }
	public void Cancel() { this.isCanceled = true; }

	public bool IsRunning {
		get { 
            // A nullable comparison is false when null, but the constructor sets both values.
            if(Time.time < enforcedMinTime) {
                return true;
            }

			if (this.isCanceled || this.isStopped || !(Time.time < endTime))
			{
				return false;
			}


			return true;
		}
	}

	public bool WasStopped {
		get { return this.isStopped; }
	}

	public bool WasCanceled {
		get { return this.isCanceled; }
	}
}
