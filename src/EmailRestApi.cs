/*
 * Wraps the email service as a Unity singleton, where each method starts an ApiEmail request and
 * settles its returned Deferred inside a UKUnityThread.Run action. The client is built in Awake,
 * while UKUnityThread.Init still waits until Start.
 */
using TalGame.Common;
using UnityEngine;
using Promises;
using TalGame.Common.Api;

public class EmailRestApi : UKUnitySingletonManuallyCreated<EmailRestApi>
{
    public string Url;

    ApiEmail api;

    protected override void Awake()
    {
        // The base class setup runs first, before the URL is read and the client is built.
        base.Awake();
        ClientConfig.ReadEnv("EMAIL_URL", s => Url = s);
        // Built in Awake, so api exists earlier than in the wrappers that build their client in
        // Start.
        api = new ApiEmail(Url);
    }

    void Start()
    {
        UKUnityThread.Init();
    }

    public Deferred SetNewsletter(string sessionId, int setting)
    {
        var d = new Deferred();
        api.SetNewsletter(sessionId, setting)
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
                    // Rejected without any error details from the request.
                    d.Reject();
                });
            });
        return d;
    }

    public Deferred SetEmail(string sessionId, string email)
    {
        var d = new Deferred();
        // SetEmail is the only method here that guards the request start, so a throw there becomes
        // a rejection instead of reaching the caller.
        try
        {
            api.SetEmail(sessionId, email)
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

    public Deferred<bool> HasEmail(string sessionId)
    {
        var d = new Deferred<bool>();
        api.HasEmail(sessionId)
            .Done((bool r) =>
            {
                UKUnityThread.Run(() =>
                {
                    d.Resolve(r);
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
