using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base for components that keep a static list of their live instances of type T, so managers can
/// walk them without searching the scene. A component is listed from Awake until OnDestroy.
/// Instances holds the listed components that are currently active and enabled, InstancesAll also
/// those whose object has been deactivated or that are disabled.
/// </summary>
public abstract class UKListedBehaviour<T> : UKMonoBehaviour where T : UKListedBehaviour<T>
{
    /// <summary>
    /// Every listed component in the order they woke up. Entries may be inactive, and an entry can
    /// read as null for the rest of the frame in which its object was destroyed.
    /// </summary>
    public static List<T> _instances = new List<T>();

    /// <summary>
    /// The listed components that are active and enabled, as a new list, so the caller may
    /// destroy or disable components while walking it.
    /// </summary>
    public static List<T> Instances
    {
        get
        {
            var result = new List<T>(_instances.Count);
            for (int i = 0; i < _instances.Count; i++)
            {
                T it = _instances[i];
                if (it != null && it.isActiveAndEnabled)
                {
                    result.Add(it);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Every listed component that is not destroyed, including inactive and disabled ones, as a
    /// new list.
    /// </summary>
    public static List<T> InstancesAll
    {
        get
        {
            var result = new List<T>(_instances.Count);
            for (int i = 0; i < _instances.Count; i++)
            {
                T it = _instances[i];
                if (it != null)
                {
                    result.Add(it);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Subclasses that override Awake call base.Awake() so the component is listed.
    /// </summary>
    public virtual void Awake()
    {
        T self = this as T;
        if (self != null && !_instances.Contains(self))
        {
            _instances.Add(self);
        }
    }

    protected virtual void OnDestroy()
    {
        _instances.Remove(this as T);
        // Entries destroyed without an OnDestroy call are dropped as well.
        _instances.RemoveAll(it => ReferenceEquals(it, null) || it == null);
    }
}
