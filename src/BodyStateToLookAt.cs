/*
 * Drives the Animator's look-at IK toward the body's view target. LookAt builds the target point,
 * and CallOnAnimatorIK, invoked per IK layer, sets the weight and position for LookAtLayer. The
 * applied weight is blended over frames in currentWeight, which persists between calls.
 */
using UnityEngine;

public class BodyStateToLookAt : MonoBehaviour
{
    public Transform BendTransform;

    public int LookAtLayer;
    public float LookAtHeight;
    public float Weight;
    public float BodyWeight;
    public float HeadWeight;
    public float EyesWeight;
    public float ClampWeight;
    float currentWeight;

    public float WeightBlendSpeed;

    private BodyState bodyState;
    private BodyStateToAnimation bodyStateToAnimation;

    void Awake()
    {
        bodyState = GetComponent<BodyState>();
        bodyStateToAnimation = GetComponent<BodyStateToAnimation>();
    }

    public Vector3 LookAt()
    {
        if (bodyState == null)
        {
            return transform.position;
        }

        // The view target is taken into this transform's local space and cut to a 10-unit
        // direction. It is flattened against up and raised by LookAtHeight, then placed in world
        // space relative to BendTransform rather than this transform.
        Vector3 localLookAt = transform.InverseTransformPoint(bodyState.ViewAt);
        Vector3 lookAtOnCharPlane = UKMathHelper.ProjectOntoPlane(localLookAt.normalized * 10, Vector3.up) +  Vector3.up * LookAtHeight;
        Vector3 targetLookAt = BendTransform.TransformPoint(lookAtOnCharPlane);

        return targetLookAt;
    }

    public void CallOnAnimatorIK(Animator animator, int layerIndex, bool isIkForcefullyDisabled)
    {
        if (bodyState.IsDead)
        {
            return;
        }

        if (layerIndex == LookAtLayer)
        {
            Vector3 lookAtPosition = LookAt();
            float weight = Weight;

            // A target closer than one unit, or a moving body, drops the target weight to zero.
            if (Vector3.Distance(lookAtPosition, transform.position) < 1)
            {
                weight = 0;
            }
            else if (bodyState.IsMoving)
            {
                weight = 0;
            }

            if (isIkForcefullyDisabled)
            {
                weight = 0;
            }

			// While idle, the weight moves toward its target by WeightBlendSpeed per second. For
			// example, speed 2 at 50 fps moves 0.04 per frame, taking 0.5 s from 0 to 1. In any
			// other state it is cut to zero at once.
			if (bodyStateToAnimation.IsIdle)
			{
				currentWeight = Mathf.MoveTowards(currentWeight, weight, Time.deltaTime * WeightBlendSpeed);
			}
			else
			{
                currentWeight = 0;
			}
            
            animator.SetLookAtWeight(currentWeight, BodyWeight, HeadWeight, EyesWeight, ClampWeight);
            animator.SetLookAtPosition(lookAtPosition);

        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.blue;
        Vector3 targetLookAt = LookAt();
        Gizmos.DrawLine(transform.position, targetLookAt);
    }
}
