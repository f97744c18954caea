using System.Collections;
using TalGameCommon.Data.Scripting;
using TalGameCommon.Utils;
using Promises;
using ExitGames.Client.Photon;
using PrilaRia;

/// <summary>
/// Access repository for data store values
/// </summary>
public class DataServiceDataStore : UKUnitySingletonManuallyCreated<DataServiceDataStore>
{
    public float CacheTimeout = 60f;

    /// <summary>
    /// Bare minimum to get local player context name
    /// </summary>
    CachePromise2<string, Value, string, string> cacheContextNameValue = new CachePromise2<string, Value, string, string>((key, context, name) =>
    {	
        // Loader run on a cache miss. The cache key is "context.name", and context and name are
        // passed on to the request.
        Deferred<Value> d = new Deferred<Value>();

        // Without a game instance no request can be sent, so the promise is rejected at once.
        if (UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance == null)
        {
            d.Reject();
            return d;
        }

        InGameState.Instance.DeferredSendGetDataStoreValue(UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance, context, name)
            .Done(delegate(OperationResponse r)
            {
                // Any return code other than OK rejects.
                if (!r.Returns(TalGame.Common.ReturnCode.OK))
                {
                    d.Reject();
                    return;
                }

                d.Resolve(r.Payload<Value>());

            })
            .Fail(() => d.Reject());

        return d;

    });

    /// <summary>
    /// Add gameobject to the scene with this to periodically refresh all DataStoreValue protocols
    /// </summary>
    void Start()
    {
        // Listen for entering game state, then know that we have a player context to work with
        UKMessenger.AddListener<PrilaRia.GameState>("state.enter", base.gameObject, delegate(PrilaRia.GameState gameState) 
        {
            if (gameState == PrilaRia.GameState.InGame)
            {
                // Entering the game clears the values so ones read before it are not served again.
                cacheContextNameValue.Clear();
            }
        });

        // Refresh DataStoreValue cache every minute
        InvokeRepeating("Clear", CacheTimeout, CacheTimeout);

        UKMessenger.AddListener ("debug.clear_caches", base.gameObject, delegate() 
        {
            Clear();
        });
    }
    
    IEnumerator CoTest()
    {
        while (true)
        {
            if (UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance.State != PrilaRia.GameState.InGame)
            {
                yield return new UnityEngine.WaitForSeconds(1f);
                continue;
            }

            yield return new UnityEngine.WaitForSeconds(10f);

            GetValue("character", "name").Done(delegate(Value v) {
                UnityEngine.Debug.Log("character.name " + v);
            });

            GetValue("clan", "name").Done(delegate(Value v) {
                UnityEngine.Debug.Log("clan.name " + v);
            });
        }
    }

    /// <summary>
    /// For example, context "clan" and name "name" give "clan.name".
    /// </summary>
    string Key(string context, string name)
    {
        return context + "." + name;
    }

    /// <summary>
    /// Returns DataStoreValue for the given context and name
    /// </summary>
    public Promise<Value> GetValue(string context, string name)
    {
        return cacheContextNameValue.Get(Key(context, name), context, name);
    }

    /// <summary>
    /// Clears all DataStoreValue caches
    /// NOTE: Automatically called every minute, but you should call as necessary if you know that stats have changed
    /// </summary>
    public void Clear()
    {
        // This is called by name through InvokeRepeating in Start, so renaming it stops the
        // periodic refresh.
        cacheContextNameValue.Clear();
    }
} // DataServiceDataStore
