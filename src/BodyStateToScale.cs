/*
 * Scales its object uniformly toward the MeshScale of the nearest BodyState on itself or a parent.
 * That BodyState is re-found on Start, OnEnable and the mesh-baker and initial-state callbacks.
 */
using log4net;
using UnityEngine;

public class BodyStateToScale : MonoBehaviour
{
    private static readonly ILog log = LogManager.GetLogger(typeof(BodyStateToScale));

    private BodyState bodyState;

    void Rebind()
    {
        this.bodyState = GetComponentInParent<BodyState>();
    }

    void Update()
    {
        if (bodyState != null)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("set scale to {0} on {1}", bodyState.MeshScale, bodyState.gameObject);
            }
            // Moves halfway each frame from the current x scale, so 1 toward 2 gives 1.5, 1.75,
            // 1.875. The rate therefore depends on frame rate.
            transform.localScale = Vector3.one * Mathf.Lerp(transform.localScale.x, bodyState.MeshScale, 0.5f);
        }
    }

    void Start()
    {
        Rebind();
    }

    void OnEnable()
    {
        Rebind();
    }

    public void MeshBakerFinished()
    {
        Rebind();
    }

    public void SetInitialState()
    {
        Rebind();
    }
}
