/*
 * Exposes the account service to game code as a Unity singleton, with one method per request, and
 * each method returns a Deferred that the caller can attach handlers to at once. Start reads
 * ACCOUNT_URL into Url and builds the ApiAccount client from it, so every wrapper needs Start to
 * have run first. Each wrapper starts the matching ApiAccount request. When that inner deferred
 * settles, the wrapper resolves or rejects its own outer deferred from inside a UKUnityThread.Run
 * action. Failures pass the inner deferred to SetError when one exists, and wrappers with a try
 * block also turn a synchronous throw into a plain rejection.
 */
using TalGame.Common;
using UnityEngine;
using Promises;
using TalGame.Common.Api;

public class AccountRestApi : UKUnitySingletonManuallyCreated<AccountRestApi>
{
    /// <summary>
    /// Public so it can be set on the component. ReadEnv's callback may overwrite it in Start, and
    /// it is read only once there to build api, so later changes do not reach any request.
    /// </summary>
    public string Url;

    /// <summary>
    /// Null until Start runs; if a wrapper is called earlier, only the wrappers with a try block
    /// catch the resulting exception.
    /// </summary>
    ApiAccount api;

    void Start()
    {
        // Initialized before any wrapper schedules work through UKUnityThread.Run.
        UKUnityThread.Init();
        ClientConfig.ReadEnv("ACCOUNT_URL", s => Url = s);
        // Built after ReadEnv so the client receives the environment-supplied Url whenever the
        // callback delivered one.
        api = new ApiAccount(Url);
    }

    // create a new account
    //   username - account name
    //   password - account pw
    // returns a Deferred object, where the promise wraps a string resulting containing the session ID
    public Deferred<string> Signup(string username, string password, string key)
    {
        // Returned while still pending; it settles later, through one of the two scheduled actions
        // below.
        var d = new Deferred<string>();
        // There is no try block here, so a synchronous throw from api.Signup, such as from a null
        // api before Start, reaches the caller instead of rejecting d.
        var dapi = api.Signup(username, password, key);
        dapi.Done((string sessionid) =>
        {
            // The result is not handed to d directly but wrapped in a UKUnityThread.Run action, so
            // d's handlers run from that scheduled action rather than from the inner request's
            // callback.
            UKUnityThread.Run(() =>
            {
                d.Resolve(sessionid);
            });
        }).Fail(() =>
        {
            UKUnityThread.Run(() =>
            {
                // SetError receives the inner deferred before Reject is called, so whatever error
                // it records is already attached when the rejection is signalled.
                d.SetError(dapi);
                d.Reject();
            });
        });
        return d;
    }

    // create an account or login with steam
    // hexEncodedSteamTicket - the steam encrypted ticket as HEX cstr
    // as stated in https://partner.steamgames.com/doc/api/ISteamUser:BeginAuthSession
    // returns a Deferred object, where the promise wraps a string resulting containing the session ID
    public Deferred<string> LoginViaSteam(string hexEncodedSteamTicket)
    {
        var d = new Deferred<string>();
        var dapi = api.LoginViaSteam(hexEncodedSteamTicket);
        dapi.Done((string sessionid) =>
        {
            UKUnityThread.Run(() =>
            {
                d.Resolve(sessionid);
            });
        }).Fail(() =>
        {
            UKUnityThread.Run(() =>
            {
                d.SetError(dapi);
                d.Reject();
            });
        });
        return d;
    }

    public Deferred<string> Login(string username, string password)
    {
        var d = new Deferred<string>();
        // Same unguarded pattern as Signup: an exception while starting the request propagates to
        // the caller.
        var dapi = api.Login(username, password);
        dapi.Done((string sessionid) =>
        {
            UKUnityThread.Run(() =>
            {
                d.Resolve(sessionid);
            });
        }).Fail(() =>
        {
            UKUnityThread.Run(() =>
            {
                d.SetError(dapi);
                d.Reject();
            });
        });
        return d;
    }

    public Deferred<bool> OwnsGame(string sessionId)
    {
        var d = new Deferred<bool>();
        // Unlike the login wrappers, this call is guarded, so an exception thrown while starting
        // the request becomes a rejection of d.
        try
        {
            var dapi = api.OwnsGame(sessionId);
            dapi.Done((bool r) =>
            {
                UKUnityThread.Run(() =>
                {
                    d.Resolve(r);
                });
            }).Fail(() =>
            {
                UKUnityThread.Run(() =>
                {
                    d.SetError(dapi);
                    d.Reject();
                });
            });
        }
        catch
        {
            // When starting the request threw, no inner deferred exists, so d is rejected without
            // SetError and carries no error details.
            UKUnityThread.Run(() =>
            {
                d.Reject();
            });
        }
        return d;
    }

    public Deferred<int> GetFreeUntilTs(string sessionId)
    {
        var d = new Deferred<int>();
        try
        {
            var dapi = api.GetFreeUntilTs(sessionId);
            dapi.Done((int r) =>
            {
                UKUnityThread.Run(() =>
                {
                    d.Resolve(r);
                });
            }).Fail(() =>
            {
                UKUnityThread.Run(() =>
                {
                    d.SetError(dapi);
                    d.Reject();
                });
            });
        }
        catch
        {
            UKUnityThread.Run(() =>
            {
                d.Reject();
            });
        }
        return d;
    }

    public Deferred<bool> IsVip(string sessionId)
    {
        var d = new Deferred<bool>();
        try
        {
            var dapi = api.IsVip(sessionId);
            dapi.Done((bool isVip) =>
            {
                UKUnityThread.Run(() =>
                {
                    d.Resolve(isVip);
                });
            }).Fail(() =>
            {
                UKUnityThread.Run(() =>
                {
                    d.SetError(dapi);
                    d.Reject();
                });
            });
        }
        catch
        {
            UKUnityThread.Run(() =>
            {
                d.Reject();
            });
        }
        return d;
    }

    public Deferred<int> GetPlaytimeInSec(string sessionId)
    {
        var d = new Deferred<int>();
        try
        {
            var dapi = api.GetPlaytimeInSec(sessionId);
            dapi.Done((int r) =>
            {
                UKUnityThread.Run(() =>
                {
                    d.Resolve(r);
                });
            }).Fail(() =>
            {
                UKUnityThread.Run(() =>
                {
                    d.SetError(dapi);
                    d.Reject();
                });
            });
        }
        catch
        {
            UKUnityThread.Run(() =>
            {
                d.Reject();
            });
        }
        return d;
    }

    public Deferred ResetPassword(string username)
    {
        var d = new Deferred();
        try
        {
            var dapi = api.ResetPassword(username);
            dapi.Done((bool ok) =>
            {
                UKUnityThread.Run(() =>
                {
                    // A request that completes but reports false counts as a failure, with the
                    // inner deferred's error attached. Callers therefore see one rejection path
                    // for both a false result and a failed request.
                    if (ok)
                        d.Resolve();
                    else
                    {
                        d.SetError(dapi);
                        d.Reject();
                    }
                });
            }).Fail(() =>
            {
                UKUnityThread.Run(() =>
                {
                    d.SetError(dapi);
                    d.Reject();
                });
            });
        }
        catch
        {
            UKUnityThread.Run(() =>
            {
                d.Reject();
            });
        }
        return d;
    }

    public Deferred<ApiAccount.ReservedNames> GetReservedNames(string sessionId)
    {
        var d = new Deferred<ApiAccount.ReservedNames>();
        try
        {
            var dapi = api.GetReservedNames(sessionId);
            dapi.Done((ApiAccount.ReservedNames data) =>
            {
                UKUnityThread.Run(() =>
                {
                    // Resolves with the ReservedNames object exactly as ApiAccount delivered it.
                    d.Resolve(data);
                });
            }).Fail(() =>
            {
                UKUnityThread.Run(() =>
                {
                    d.SetError(dapi);
                    d.Reject();
                });
            });
        }
        catch
        {
            UKUnityThread.Run(() =>
            {
                d.Reject();
            });
        }
        return d;
    }

    public Deferred SetReservedNames(string sessionId, string[] charNames, string[] clanNames)
    {
        var d = new Deferred();
        try
        {
            var dapi = api.SetReservedNames(sessionId, charNames, clanNames);
            // The inner deferred completes with no value, so d is resolved without one.
            dapi.Done(() =>
            {
                UKUnityThread.Run(() =>
                {
                    d.Resolve();
                });
            }).Fail(() =>
            {
                UKUnityThread.Run(() =>
                {
                    d.SetError(dapi);
                    d.Reject();
                });
            });
        }
        catch
        {
            UKUnityThread.Run(() =>
            {
                d.Reject();
            });
        }
        return d;
    }
}
