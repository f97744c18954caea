using UnityEngine;

namespace MireVio {

	/**	Usage:
		- Be able to set current real value
			- In LateUpdate
		- Get current visible value
			- In FixedUpdate
		- Load objects with physics in values so they can simulate it after setting visible values, forcing when applicable
			- In UpdateAfter
	*/
	public class LocalValueVector3Smoothed {
		
		public float ForceThreshold = 0.25f;
		public float FlutterThreshold = 0.1f;
		public float FlutterAcksTolerable = 3;
		
		LocalValueVector3 realValue = new LocalValueVector3();
		Vector3 visibleValue;
		int flutterAcksOff;

		public void Init(int seqNr, Vector3 val) {
			realValue.Init(seqNr, val);
			visibleValue = val;
			flutterAcksOff = 0;
		}

		/// <summary>
		/// Records the current real value under seqNr without changing it.
		/// </summary>
		public void Mark(int seqNr) {
			realValue.Mark(seqNr, realValue.Value);
		}
				
		public void Ack(int seqNr, Vector3 val) {
			realValue.Ack(seqNr, val);
			// Distance between the acknowledged real value and what is shown decides whether to
			// snap.
			var dif = Vector3.Distance(realValue.Value, visibleValue);
			var force = false;
			// A gap above ForceThreshold, 0.25 by default, snaps at once.
			if (dif > ForceThreshold) {
				if (log.IsDebugEnabled) log.Debug("FORCE");
				force = true;
			} else if (dif > FlutterThreshold) {
				if (log.IsDebugEnabled) log.Debug("FLUTTER");
				flutterAcksOff++;
				if (flutterAcksOff > FlutterAcksTolerable) {
					force = true;
				}
			} else {
				flutterAcksOff = 0;
			}
			
			if (force) {
				if (log.IsDebugEnabled) log.Debug("EXECUTE FORCE");
				visibleValue = realValue.Value;
				flutterAcksOff = 0;
			}
		}
		
		public Vector3 Value {
			get {
				return visibleValue;
			}
		}
		
		static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(LocalValueVector3Smoothed));
		
		public System.Collections.Generic.IEnumerable<ValueChanges<Vector3>.Entry> Enum() {
			return realValue.Enum();
		}
		
		/// <summary>
		/// Shifts shown and real values together so a local move does not count as a correction
		/// gap.
		/// </summary>
		public void Move(Vector3 step) {
			visibleValue += step;
			realValue.Value += step;
		}
	}

}
