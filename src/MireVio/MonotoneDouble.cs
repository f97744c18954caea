/*
 * Advances NiceValue by ChangePerSec per second while UglyValue advances by the same step and can
 * also be jumped with SetUgly. Each AddLocalTime eases a speed factor toward FactorFast or
 * FactorSlow so NiceValue drifts back toward UglyValue.
 */
namespace MireVio {
	public class MonotoneDouble {
		public double NiceValue;
		public double UglyValue;
		
		public double FactorSlow = 0.75;
		public double FactorFast = 1.25;

		public double ChangePerSec = 1;
		public double FactorChangeSpeed = 1;
		double FactorCurrent = 1;
		
		public double Off {
			get {
				return UglyValue - NiceValue;
			}
		}

		public void Init(double val, double changePerSec) {
			this.ChangePerSec = changePerSec;
			FactorCurrent = 1;
			NiceValue = val;
			UglyValue = val;
		}

		public void AddLocalTime(double dt) {
			var delta = dt * ChangePerSec;
			UglyValue += delta;
			var factorTarget = 1.0;
			// Example: Nice 10, Ugly 10.5, delta 0.1 makes Ugly 10.6 and Nice plus delta 10.1, so
			// the target factor is FactorFast.
			if (NiceValue + delta < UglyValue) {
				factorTarget = FactorFast;
			} else if (NiceValue + delta > UglyValue) {
				factorTarget = FactorSlow;
			}
			// The factor is moved toward its target with a step of dt * FactorChangeSpeed instead
			// of switching at once.
			FactorCurrent = UKMathHelper.MoveTowards(FactorCurrent, factorTarget, dt * FactorChangeSpeed);
			NiceValue += FactorCurrent * delta;
		}

		public void SetUgly(double t) {
			UglyValue = t;
		}
	}
}
