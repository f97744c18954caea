/*
 * Forwards the Animator's per-layer IK callback to a BodyStateToLookAt, along with a flag that
 * forces the look-at weight to zero. EventDisableIk sets that flag and EventEnableIk clears it.
 */
using log4net;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class BodyStateToLookAtIkCall : MonoBehaviour
{
    private static readonly ILog log = LogManager.GetLogger(typeof(BodyStateToLookAtIkCall));

    private Animator animator;

    public BodyStateToLookAt BodyStateToLookAt;

    private bool isIkForcefullyDisabled;

    void Awake()
    {
        animator = GetComponent<Animator>();
    }

    /// <summary>
    /// BodyStateToLookAt must be assigned before the Animator runs IK.
    /// </summary>
    void OnAnimatorIK(int layerIndex)
    {
        BodyStateToLookAt.CallOnAnimatorIK(animator, layerIndex, isIkForcefullyDisabled);
    }

    void EventEnableIk()
    {
        if (log.IsDebugEnabled)
        {
            log.Debug("EventEnableIk");
        }

        isIkForcefullyDisabled = false;
    }

    void EventDisableIk()
    {
        if (log.IsDebugEnabled)
        {
            log.Debug("EventDisableIk");
        }

        isIkForcefullyDisabled = true;
    }
}
