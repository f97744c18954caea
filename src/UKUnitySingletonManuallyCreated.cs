using log4net;
using UnityEngine;

/// <summary>
/// Base of the components that exist once and are placed in a scene by hand ("manually created"):
/// nothing creates them on demand. Instance is the component registered in Awake, or, when there
/// is none (a subclass hides Awake, or asks before the component woke up), the first active one
/// found in the loaded scenes. Instance is null while no such component exists, so optional
/// singletons can be tested with Instance != null.
/// </summary>
public abstract class UKUnitySingletonManuallyCreated<T> : UKMonoBehaviour where T : MonoBehaviour
{
    private static readonly ILog log = LogManager.GetLogger(typeof(UKUnitySingletonManuallyCreated<T>));

    private static T instance;
    private static int lastFailedSearchFrame = -1;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                // A search that found nothing is not repeated in the same frame, since optional
                // singletons are asked for many times per frame.
                int frame = Time.frameCount;
                if (frame == lastFailedSearchFrame)
                {
                    return null;
                }
                instance = FindObjectOfType<T>();
                if (instance == null)
                {
                    lastFailedSearchFrame = frame;
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// Registers this component as the instance. A second live component of the same type replaces
    /// the first, with a warning, since scenes are expected to hold one.
    /// </summary>
    protected virtual void Awake()
    {
        if (instance != null && !ReferenceEquals(instance, this))
        {
            if (log.IsWarnEnabled)
            {
                log.WarnFormat("second {0} on {1}, replacing the one on {2}", typeof(T).Name, name, instance.name);
            }
        }
        instance = this as T;
        lastFailedSearchFrame = -1;
    }

    protected virtual void OnDestroy()
    {
        if (ReferenceEquals(instance, this))
        {
            instance = null;
        }
    }
}
