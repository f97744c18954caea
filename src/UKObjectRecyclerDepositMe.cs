using UnityEngine;

/// <summary>
/// Marks an object that was handed out by a UKObjectRecycler and remembers its pool, so it can be
/// given back with UKObjectRecycler.DepositObject(gameObject) instead of being destroyed. The
/// recycler adds and updates it; code that cleans up checks for it to decide between depositing
/// and destroying.
/// </summary>
public class UKObjectRecyclerDepositMe : MonoBehaviour
{
    /// <summary>
    /// The pool the object belongs to.
    /// </summary>
    [HideInInspector]
    public string Key;

    /// <summary>
    /// The recycler that owns the pool; when it is gone the object goes to UKObjectRecycler.Instance.
    /// </summary>
    [HideInInspector]
    public UKObjectRecycler Recycler;

    /// <summary>
    /// True while the object lies in its pool.
    /// </summary>
    [HideInInspector]
    public bool IsDeposited;

    /// <summary>
    /// Returns this object to its pool.
    /// </summary>
    public void DepositMe()
    {
        UKObjectRecycler.DepositObject(gameObject);
    }
}
