/*
 * Exposes the challenges service as a Unity singleton. Each method starts an ApiChallenges request
 * and returns a Deferred that is resolved or rejected inside a UKUnityThread.Run action once the
 * request settles. Start reads CHALLENGES_URL into Url, builds the client and copies IsTesting
 * into it, so every wrapper needs Start to have run. Failures reject with no error attached, and
 * none of these wrappers catch synchronous exceptions. GetNumberOfSolvedActiveChallenges is the
 * one method built on another wrapper rather than directly on the client.
 */
using System.Collections.Generic;
using TalGame.Common;
using UnityEngine;
using Promises;
using TalGame.Common.Api;
using System.Linq;

public class ChallengesRestApi : UKUnitySingletonManuallyCreated<ChallengesRestApi>
{
    public string Url;

    ApiChallenges api;

    /// <summary>
    /// Copied into api only once, in Start; changing it afterwards does not affect the client.
    /// </summary>
    public bool IsTesting;

    void Start()
    {
        UKUnityThread.Init();
        ClientConfig.ReadEnv("CHALLENGES_URL", s => Url = s);
        api = new ApiChallenges(Url);
        // Must follow the construction on the previous line, because it sets the flag on the new
        // client instance.
        api.IsTesting = IsTesting;
    }

    public Deferred<bool> RequestRedraw(string sessionId, string challengeId)
    {
        var d = new Deferred<bool>();
        // Not wrapped in try, so a throw while starting the request, including from a null api
        // before Start, reaches the caller rather than rejecting d.
        api.RequestRedraw(sessionId, challengeId)
            .Done((bool ok) =>
            {
                UKUnityThread.Run(() =>
                {
                    d.Resolve(ok);
                });
            })
            .Fail(() =>
            {
                UKUnityThread.Run(() =>
                {
                    // Rejected without SetError, so callers get no error details from the failed
                    // request.
                    d.Reject();
                });
            });
        return d;
    }

    public Deferred<bool> IsActive(string sessionId)
    {
        var d = new Deferred<bool>();
        api.IsActive(sessionId)
            .Done((bool isActive) =>
            {
                UKUnityThread.Run(() =>
                {
                    d.Resolve(isActive);
                });
            })
            .Fail(() =>
            {
                UKUnityThread.Run(() =>
                {
                    d.Reject();
                });
            });
        return d;
    }

    public Deferred<ApiChallenges.RewardChanges> RequestRewards(string sessionId)
    {
        var d = new Deferred<ApiChallenges.RewardChanges>();
        // Resolves with the RewardChanges object as the client returned it, without inspecting it.
        api.RequestRewards(sessionId)
            .Done((ApiChallenges.RewardChanges changes) =>
            {
                UKUnityThread.Run(() =>
                {
                    d.Resolve(changes);
                });
            })
            .Fail(() =>
            {
                UKUnityThread.Run(() =>
                {
                    d.Reject();
                });
            });
        return d;
    }

    public Deferred RequestFillup(string sessionId)
    {
        var d = new Deferred();
        // Completes with no value; only success or failure is reported.
        api.RequestFillup(sessionId)
            .Done(() =>
            {
                UKUnityThread.Run(() =>
                {
                    d.Resolve();
                });
            })
            .Fail(() =>
            {
                UKUnityThread.Run(() =>
                {
                    d.Reject();
                });
            });
        return d;
    }

    public Deferred<List<ApiChallenges.LevelInfo>> GetLevels(string sessionId)
    {
        var d = new Deferred<List<ApiChallenges.LevelInfo>>();
        api.GetLevels(sessionId)
            .Done((List<ApiChallenges.LevelInfo> l) =>
            {
                UKUnityThread.Run(() =>
                {
                    d.Resolve(l);
                });
            })
            .Fail(() =>
            {
                UKUnityThread.Run(() =>
                {
                    d.Reject();
                });
            });
        return d;
    }

    public Deferred SetStatus(string sessionId, List<string> activeEntryIds)
    {
        var d = new Deferred();
        // The status object the client delivers is discarded, and d completes without a value.
        api.SetStatus(sessionId, activeEntryIds)
            .Done((object st) =>
            {
                UKUnityThread.Run(() =>
                {
                    d.Resolve();
                });
            })
            .Fail(() =>
            {
                UKUnityThread.Run(() =>
                {
                    d.Reject();
                });
            });
        return d;
    }

    public Deferred<ApiChallenges.Status> GetStatus(string sessionId)
    {
        var d = new Deferred<ApiChallenges.Status>();
        api.GetStatus(sessionId)
            .Done((ApiChallenges.Status st) =>
            {
                UKUnityThread.Run(() =>
                {
                    d.Resolve(st);
                });
            })
            .Fail(() =>
            {
                UKUnityThread.Run(() =>
                {
                    d.Reject();
                });
            });
        return d;
    }

    public Deferred<ApiChallenges.CustomizeInfo> GetCustomizeInfos(string sessionId)
    {
        var d = new Deferred<ApiChallenges.CustomizeInfo>();
        api.GetCustomizeInfos(sessionId)
            .Done((ApiChallenges.CustomizeInfo ci) =>
            {
                UKUnityThread.Run(() =>
                {
                    d.Resolve(ci);
                });
            })
            .Fail(() =>
            {
                UKUnityThread.Run(() =>
                {
                    d.Reject();
                });
            });
        return d;
    }

    public Deferred<int> GetNumberOfSolvedActiveChallenges(string sessionId)
    {
        var d = new Deferred<int>();
        // Chained on the public wrapper, whose handlers already run inside UKUnityThread.Run, so
        // this method resolves and rejects d directly without scheduling again.
        ListActiveChallenges(sessionId)
            .Done((List<ApiChallenges.Challenge> l) =>
            {
                // Counts the challenges whose current score has reached or passed the goal. For
                // scores 3/5, 5/5 and 7/5 the result is 2, and an empty list gives 0.
                d.Resolve(l.Count(it => it.ScoreCurrent >= it.ScoreGoal));
            })
            .Fail(() =>
            {
                d.Reject();
            });
        return d;
    }

    public Deferred<List<ApiChallenges.Challenge>> ListActiveChallenges(string sessionId)
    {
        var d = new Deferred<List<ApiChallenges.Challenge>>();
        api.ListActiveChallenges(sessionId)
            .Done((List<ApiChallenges.Challenge> l) =>
            {
                UKUnityThread.Run(() =>
                {
                    d.Resolve(l);
                });
            })
            .Fail(() =>
            {
                UKUnityThread.Run(() =>
                {
                    d.Reject();
                });
            });
        return d;
    }

    public Deferred<List<ApiChallenges.Reward>> ListRewards(string sessionId, int beginXp, int endXp)
    {
        var d = new Deferred<List<ApiChallenges.Reward>>();
        // The XP range is passed through unchanged; ApiChallenges decides how the two bounds are
        // applied.
        api.ListRewards(sessionId, beginXp, endXp)
            .Done((List<ApiChallenges.Reward> l) =>
            {
                UKUnityThread.Run(() =>
                {
                    d.Resolve(l);
                });
            })
            .Fail(() =>
            {
                UKUnityThread.Run(() =>
                {
                    d.Reject();
                });
            });
        return d;
    }
}
