/*
 * Turns the body's RotationTransform toward BodyState.ViewForward. While the body is moving or not
 * idle, the turn follows the view continuously. While it stands idle, a forced turn starts only
 * once the view is more than TurnWithRotateThreasholdInDeg away, and that turn runs to completion.
 */
using UnityEngine;

[RequireComponent(typeof (BodyState))] public class TurnByBodyState : MonoBehaviour
{
  private BodyState bodyState;
  private BodyStateToAnimation bodyStateToAnimation;
  private bool isTurningToForcedView;
  public float TurnWithRotateThreasholdInDeg;

  public bool IsTurning
  {
    get
    {
      if (!this.isTurningToForcedView)
        return (double) this.bodyState.Movement.sqrMagnitude > 0.0;
      return true;
    }
  }

  public bool IsTurningRight
  {
    get
    {
      // Crossing up with the body direction gives the body's right side, so a positive dot means
      // the view lies to the right.
      return Vector3.Dot(Vector3.Cross(Vector3.up, this.bodyState.BodyRotationDirection), this.bodyState.ViewForward) > 0.0;
    }
  }

  private void Awake()
  {
    this.bodyState = this.GetComponent<BodyState>();
    this.bodyStateToAnimation = this.GetComponent<BodyStateToAnimation>();
  }

  private void Update()
  {
    if (this.bodyState.IsDead)
    {
      this.isTurningToForcedView = false;
    }
    else
    {
      bool flag1 = (double) this.bodyState.ViewForward.sqrMagnitude > 0.0;
      bool flag2 = (double) this.bodyState.Movement.sqrMagnitude > 0.0;
      bool flag3 = (double) this.bodyState.DegreeBetweenViewAndBody > (double) this.TurnWithRotateThreasholdInDeg;
      // Clearing comes before the threshold check, so a large angle re-arms the forced turn in the
      // same frame.
      if (flag2 || !this.bodyStateToAnimation.IsIdle)
        this.isTurningToForcedView = false;
      if (flag1 && !this.isTurningToForcedView & flag3)
        this.isTurningToForcedView = true;
      if (!flag2 && this.bodyStateToAnimation.IsIdle && !this.isTurningToForcedView)
        return;
      Quaternion quaternion = Quaternion.LookRotation(this.bodyState.ViewForward);
      // RotateTowards turns at most RotateSpeed times deltaTime degrees per frame, e.g. 360 at
      // 0.016 s gives 5.76 degrees.
      this.bodyState.RotationTransform.localRotation = Quaternion.RotateTowards(this.bodyState.RotationTransform.localRotation, quaternion, Time.deltaTime * this.bodyState.RotateSpeed);
      // The forced turn ends once the rotation is within 0.1 degrees of the view.
      if (!this.isTurningToForcedView || Quaternion.Angle(this.bodyState.RotationTransform.localRotation, quaternion) >= 0.1f)
        return;
      this.isTurningToForcedView = false;
    }
  }
}
