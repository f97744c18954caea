using log4net;
using UnityEngine;

/// <summary>
/// Singleton component that survives scene loads: the first one to wake up is kept with
/// DontDestroyOnLoad, and any later copy (e.g. from loading the scene that holds it again) destroys
/// its own GameObject, so exactly one remains. Instance is null while none exists.
/// </summary>
public abstract class UKUnitySingletonPersistent<T> : UKMonoBehaviour where T : MonoBehaviour
{
    private static readonly ILog log = LogManager.GetLogger(typeof(UKUnitySingletonPersistent<T>));

    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
            }
            return instance;
        }
    }

    /// <summary>
    /// Subclasses call base.Awake() first.
    /// </summary>
    public virtual void Awake()
    {
        if (instance != null && !ReferenceEquals(instance, this))
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("{0} already exists, destroying the copy on {1}", typeof(T).Name, name);
            }
            Destroy(gameObject);
            return;
        }
        instance = this as T;
        DontDestroyOnLoad(gameObject);
    }

    protected virtual void OnDestroy()
    {
        if (ReferenceEquals(instance, this))
        {
            instance = null;
        }
    }
}
