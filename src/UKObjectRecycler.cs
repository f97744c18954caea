using System.Collections;
using System.Collections.Generic;
using log4net;
using UnityEngine;

/// <summary>
/// Pool of GameObjects made from prefabs or templates, so objects that come and go often
/// (footsteps, popups, markers, list rows) are reused instead of instantiated and destroyed.
///
/// GetObject hands out an inactive pooled copy of the prefab, or a new one when the pool is empty,
/// activated and detached from any parent; it keeps the transform it had. Every object handed out
/// carries a UKObjectRecyclerDepositMe that remembers its pool; a pooled copy gets the message
/// OnRestart. DepositObject takes an object back: it gets the message OnDeposit, is deactivated (its
/// OnDisable runs) and, unless told otherwise, moved under the recycler so
/// destroying its former parent does not destroy it. An object that did not come from a recycler
/// cannot be reused and is destroyed instead. Pools are keyed by the prefab's name unless the
/// caller gives a key.
///
/// Instance is the recycler placed in the scene, or one created on demand.
/// </summary>
public class UKObjectRecycler : MonoBehaviour
{
    private static readonly ILog log = LogManager.GetLogger(typeof(UKObjectRecycler));

    private static UKObjectRecycler instance;

    private readonly Dictionary<string, List<GameObject>> pools = new Dictionary<string, List<GameObject>>();

    public static UKObjectRecycler Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<UKObjectRecycler>();
            }
            if (instance == null)
            {
                instance = new GameObject("UKObjectRecycler").AddComponent<UKObjectRecycler>();
            }
            return instance;
        }
    }

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    void OnDestroy()
    {
        if (ReferenceEquals(instance, this))
        {
            instance = null;
        }
    }

    // --- getting ------------------------------------------------------------------------------

    /// <summary>
    /// A copy of prefab from the pool named after it, or a new copy.
    /// </summary>
    public GameObject GetObject(GameObject prefab)
    {
        return GetObject(prefab.name, prefab);
    }

    /// <summary>
    /// A copy of template from the pool key, or a new copy of template.
    /// </summary>
    public GameObject GetObject(string key, GameObject template)
    {
        GameObject go = TakeFromPool(key);
        if (go == null)
        {
            go = Instantiate(template);
        }
        var depositMe = go.GetComponent<UKObjectRecyclerDepositMe>();
        if (depositMe == null)
        {
            depositMe = go.AddComponent<UKObjectRecyclerDepositMe>();
        }
        // a pooled copy starts over: its Start ran only the first time
        bool restarting = depositMe.IsDeposited;
        depositMe.Key = key;
        depositMe.Recycler = this;
        depositMe.IsDeposited = false;
        go.transform.SetParent(null);
        go.SetActive(true);
        if (restarting)
        {
            go.SendMessage("OnRestart", SendMessageOptions.DontRequireReceiver);
        }
        return go;
    }

    /// <summary>
    /// GetObject, placed at position with rotation.
    /// </summary>
    public GameObject GetObjectAt(Vector3 position, Quaternion rotation, GameObject prefab)
    {
        GameObject go = GetObject(prefab);
        go.transform.position = position;
        go.transform.rotation = rotation;
        return go;
    }

    private GameObject TakeFromPool(string key)
    {
        List<GameObject> pool;
        if (!pools.TryGetValue(key, out pool))
        {
            return null;
        }
        // The most recently deposited object is reused first. Objects destroyed while pooled
        // (with a former parent, or by a scene unload) are skipped.
        while (pool.Count > 0)
        {
            GameObject go = pool[pool.Count - 1];
            pool.RemoveAt(pool.Count - 1);
            if (go != null)
            {
                return go;
            }
        }
        return null;
    }

    // --- depositing ---------------------------------------------------------------------------

    /// <summary>
    /// Puts go into the pool key, whatever recycler or pool it came from. With moveToRecycler go
    /// is moved under this recycler, otherwise it stays under its current parent.
    /// </summary>
    public void DepositObject(string key, GameObject go, bool moveToRecycler)
    {
        if (go == null)
        {
            return;
        }
        var depositMe = go.GetComponent<UKObjectRecyclerDepositMe>();
        if (depositMe == null)
        {
            depositMe = go.AddComponent<UKObjectRecyclerDepositMe>();
        }
        if (depositMe.IsDeposited)
        {
            return;
        }
        depositMe.Key = key;
        depositMe.Recycler = this;
        depositMe.IsDeposited = true;

        go.SendMessage("OnDeposit", SendMessageOptions.DontRequireReceiver);
        go.SetActive(false);
        if (moveToRecycler)
        {
            go.transform.SetParent(transform, false);
        }
        List<GameObject> pool;
        if (!pools.TryGetValue(key, out pool))
        {
            pool = new List<GameObject>();
            pools[key] = pool;
        }
        pool.Add(go);
    }

    /// <summary>
    /// Returns go to the pool it was taken from and moves it under its recycler.
    /// </summary>
    public static void DepositObject(GameObject go)
    {
        DepositObject(go, true);
    }

    /// <summary>
    /// Returns go to the pool it was taken from; with moveToRecycler false it stays under its
    /// current parent, inactive. An object that did not come from a recycler is destroyed.
    /// </summary>
    public static void DepositObject(GameObject go, bool moveToRecycler)
    {
        if (go == null)
        {
            return;
        }
        var depositMe = go.GetComponent<UKObjectRecyclerDepositMe>();
        if (depositMe == null || string.IsNullOrEmpty(depositMe.Key))
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("{0} was not taken from a recycler, destroying it", go.name);
            }
            Destroy(go);
            return;
        }
        UKObjectRecycler recycler = depositMe.Recycler != null ? depositMe.Recycler : Instance;
        recycler.DepositObject(depositMe.Key, go, moveToRecycler);
    }

    /// <summary>
    /// Returns go after delay seconds, e.g. when its fade-out ends; nothing happens if go is
    /// destroyed in the meantime.
    /// </summary>
    public static void DepositObject(GameObject go, float delay, bool moveToRecycler)
    {
        if (go == null)
        {
            return;
        }
        if (delay <= 0f)
        {
            DepositObject(go, moveToRecycler);
            return;
        }
        Instance.StartCoroutine(Instance.CoDepositLater(go, delay, moveToRecycler));
    }

    private IEnumerator CoDepositLater(GameObject go, float delay, bool moveToRecycler)
    {
        yield return new WaitForSeconds(delay);
        if (go != null)
        {
            DepositObject(go, moveToRecycler);
        }
    }

    /// <summary>
    /// Deposits every direct child of parent and moves them under the recycler.
    /// </summary>
    public static void DepositAllChilds(GameObject parent)
    {
        DepositAllChilds(parent, true);
    }

    /// <summary>
    /// Deposits every direct child of parent, last child first.
    /// </summary>
    public static void DepositAllChilds(GameObject parent, bool moveToRecycler)
    {
        if (parent == null)
        {
            return;
        }
        Transform t = parent.transform;
        for (int i = t.childCount - 1; i >= 0; i--)
        {
            DepositObject(t.GetChild(i).gameObject, moveToRecycler);
        }
    }

    /// <summary>
    /// Same as DepositAllChilds(parent); the name with the typo is the one some callers use.
    /// </summary>
    public static void DespositAllChilds(GameObject parent)
    {
        DepositAllChilds(parent, true);
    }
}
