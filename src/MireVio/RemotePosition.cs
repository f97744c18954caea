/*
 * Holds the latest authoritative position, time and velocity of a remotely driven object and
 * derives positions to display. Set accepts only updates with a higher change counter, records
 * when the position last actually changed, and keeps the last non-zero speed for corrections. Get
 * extrapolates linearly from the last update, capped at ExtrapolateDeltaTimeLimit seconds.
 * SmoothGet picks SmoothGet1 or SmoothGet2 by SmoothGetMode; both clear a pending teleport flag
 * and snap to the extrapolated position once.
 */
using UnityEngine;

namespace MireVio {
	/*Smooths using SmoothDamp, to not confuse with dead reckoning
	*Extrapolates position
	*Refuses update by age. Returns current extrapolation, but uses oldest reference time stamp, so ages naturally.
	*The current velocity of the position is extrapolated based on position change, as available from tick to tick.
	*/
	public class RemotePosition {
		public float IgnoreCorrectionThreshold;
		public float SmoothDampTime;
		public float SmoothDampThreshold;
		public float ExtrapolateDeltaTimeLimit = 1;
		public float ForceCorrectionThreshold = 2;
		public float CorrectionSpeedFactor = 0.1f;
		/// <summary>
		/// Magnitude of the last non-zero velocity passed to Set; zero velocities leave it
		/// unchanged.
		/// </summary>
		float correctionSpeed;

		Vector3 lastCorrectPosition;
		double lastCorrectTime;
		Vector3 lastCorrectVelocity;

		/**If position does not change in time*/
		public float ForceCorrectPositionAfterTimeWithoutMovement = 1;
		double lastCorrectTimePositionChange;
		
		bool isTeleportImminent;

		/// <summary>
		/// Starts at -1 so an update with counter 0 is still accepted.
		/// </summary>
		int changeCounter = -1;
		public void Set(int changeCounter, double t, Vector3 pos, Vector3 vel, bool isTeleport) {
			// Updates with a stale or repeated counter are dropped without touching any state.
			if (this.changeCounter >= changeCounter) {
				return;
			}
			this.changeCounter = changeCounter;
			
			// Only a real move refreshes this time; SmoothGet2 compares it with lastCorrectTime to
			// detect an object standing still.
			if (Vector3.Distance(pos, lastCorrectPosition) > float.Epsilon) {
				lastCorrectTimePositionChange = t;
			}

			lastCorrectPosition = pos;
			lastCorrectTime = t;
			lastCorrectVelocity = vel;

			//CATCH UP
			//If velocity is zero, just inherit last velocity until we actually move
			float vm = vel.magnitude;
			
			if (vm > float.Epsilon) {
				correctionSpeed = vm;
			}
			
			if (isTeleport) {
				isTeleportImminent = true;
			}
		}

		public int SmoothGetMode = 1;
		public float SMDistanceThreshold = 2;


		Vector3 currentSmoothDampVelocity;
		public float SMTimeOffset;


		public UKTuple<Vector3, Vector3> Get(double t) {
			// A query earlier than the last update returns it unchanged instead of extrapolating
			// backward.
			if (t < lastCorrectTime) {
				return new UKTuple<Vector3, Vector3>(lastCorrectPosition, lastCorrectVelocity);
			}
			// Example: update at t=5, query at 5.3 moves 0.3 s along the velocity; a query at 7 is
			// capped at 1 s with the default limit.
			var deltaTime = Mathf.Min(ExtrapolateDeltaTimeLimit, (float)(t - lastCorrectTime));
			return new UKTuple<Vector3, Vector3>(lastCorrectPosition + lastCorrectVelocity * deltaTime, lastCorrectVelocity);
		}

		public Vector3 SmoothGet(double t, float dt, Vector3 currentPosition) {
			if (SmoothGetMode == 1) {
				return SmoothGet1(t, dt, currentPosition);
			} else {
				return SmoothGet2(t, dt, currentPosition);
			}
		}
		

		public Vector3 SmoothGet1(double t, float dt, Vector3 currentPosition) {
			// Samples the extrapolation SMTimeOffset seconds ahead of t.
			var _ = Get(t + SMTimeOffset);
			var futurePosition = _.a;
			var futureVelocity = _.b;
			
			if (isTeleportImminent) {
				isTeleportImminent = false;
				return futurePosition;
			}
			
			bool validMove = futureVelocity.sqrMagnitude > 0;

			var velocityDir = futureVelocity.sqrMagnitude > 0 ? futureVelocity.normalized : Vector3.zero;
			var extrapolatedPosition = currentPosition + futureVelocity * dt;
			
			// Gap between where one frame of reported velocity takes the object and where the
			// extrapolation says it should be.
			var targetDeltaPosition = futurePosition - extrapolatedPosition;

			//SIDESTEP
			var sidelDir = Vector3.Cross(velocityDir, Vector3.up);
			// Sideways direction is horizontal and perpendicular to travel; only the gap along it
			// is corrected by a fixed-speed step.
			var deltaDot = UKMathHelper.ProjectOntoLine(targetDeltaPosition, Vector3.zero, sidelDir);
			
			if (deltaDot.sqrMagnitude > 0) {
				var sideStep = deltaDot.normalized * correctionSpeed * CorrectionSpeedFactor * dt;
				extrapolatedPosition += sideStep;
			}
			
			// Close and moving keeps the velocity-driven step; otherwise SmoothDamp takes over,
			// carrying its velocity across calls in currentSmoothDampVelocity.
			if (Vector3.Distance(extrapolatedPosition, futurePosition) < SMDistanceThreshold && validMove) {
				return extrapolatedPosition;
			} else {
				return Vector3.SmoothDamp(currentPosition, futurePosition, ref currentSmoothDampVelocity, SmoothDampTime);
			}
		}
		
		public Vector3 SmoothGet2(double t, float dt, Vector3 currentPosition) {
			bool validMove = lastCorrectVelocity.sqrMagnitude > 0;

			var _ = Get(t);
			var futurePosition = _.a;
			
			if (isTeleportImminent) {
				isTeleportImminent = false;
				//Hard snap in this case
				currentPosition = futurePosition;
				// Assigning currentPosition changes only the local parameter; the caller sees the
				// snap through this return value.
				return futurePosition;
			}
			
			var distFromFuture = Vector3.Distance(futurePosition, currentPosition);
			// True when the last update arrived more than
			// ForceCorrectPositionAfterTimeWithoutMovement seconds after the position last
			// changed.
			var forceFlutterDetection = ForceCorrectPositionAfterTimeWithoutMovement < lastCorrectTime - lastCorrectTimePositionChange;
			bool validMoveDistance = distFromFuture > float.Epsilon;
			if (validMove ||
				(Vector3.Distance(futurePosition, currentPosition) >= IgnoreCorrectionThreshold ||
				forceFlutterDetection && validMoveDistance)
				| (lastCorrectVelocity.sqrMagnitude <= float.Epsilon)
				) {
				// Example: speed 5, factor 0.1 and dt 0.02 allow 0.01 units of movement this call.
				float deltaMax = dt * correctionSpeed * CorrectionSpeedFactor;
				currentPosition = Vector3.MoveTowards(currentPosition, futurePosition, deltaMax);
				
			}
			
			//Hard snap if too far away
			if (distFromFuture > ForceCorrectionThreshold) {
				// distFromFuture was measured before the MoveTowards step, so the snap depends on
				// the gap at the start of the call.
				currentPosition = futurePosition;
				return futurePosition;
			}
			
			return currentPosition;
		}
	}
}
