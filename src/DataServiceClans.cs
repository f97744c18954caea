/*
 * Serves clan info by ID through a timed promise cache. The cache's fetch function sends a clan
 * request for the local game and resolves with the response payload. Callers can await the cached
 * promise, read the last resolved value at once, or invalidate the entry for one clan.
 */
using Promises;
using System.Linq;
using TalGameCommon.Data;

using PrilaRia;
using ExitGames.Client.Photon;
using TalGameCommon.Utils;

/// <summary>
/// Fetches clandata from server and caches it.
/// </summary>
public class DataServiceClans : UKUnitySingletonManuallyCreated<DataServiceClans>
{
    CacheTimedPromise<int, TalGameCommon.Data.Clan.ClanInfo> cache;

    /// <summary>
    /// The value is read once, in Awake, when the cache is built; changes made afterwards do not
    /// reach the cache.
    /// </summary>
    [UnityEngine.SerializeField]
    private int CacheTimeout = 60;

    protected override void Awake()
    {
        base.Awake();
        this.cache = new CacheTimedPromise<int, TalGameCommon.Data.Clan.ClanInfo>( ( int clanId ) =>
        {
            var promFresh = new Deferred<TalGameCommon.Data.Clan.ClanInfo>();

            var prom = InGameState.Instance.DeferredSendClanGet( UKUnitySingletonManuallyCreated<Game>.Instance, clanId );
            prom.Done( ( response ) =>
            {
                // A payload that fails to parse rejects the promise rather than throwing out of
                // the callback, as a failed request does.
                try
                {
                    var clan = response.Payload<TalGameCommon.Data.Clan.ClanInfo>();
                    promFresh.Resolve( clan );
                }
                catch
                {
                    promFresh.Reject();
                }
            } ).Fail( () =>
            {
                promFresh.Reject();
            } );

            return promFresh;
        }, CacheTimeout );
    }

    public Promise<TalGameCommon.Data.Clan.ClanInfo> PromGetClan( int clanId )
    {
        return cache.Get( clanId );
    }

    public TalGameCommon.Data.Clan.ClanInfo GetClan( int clanId )
    {
        return this.cache.GetLastResolved( clanId );
    }

    public void Invalidate( int clanId )
    {
        this.cache.Invalidate( clanId );
    }
}
