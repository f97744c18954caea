/*
 * Wraps the ApiProducts client for Unity code: each method forwards to the matching api call and
 * settles a new Promises.Deferred inside UKUnityThread.Run, not directly in the api callback.
 * Start initialises UKUnityThread, lets ClientConfig.ReadEnv supply Url from PRODUCTS_URL, and
 * only then builds api, so every method depends on Start having run first.
 */
#pragma warning disable 0168

using System.Collections.Generic;
using TalGame.Common.Api;
using UnityEngine;

public class ProductsRestApi : UKUnitySingletonManuallyCreated<ProductsRestApi>
{
    public string Url;
    private ApiProducts api;

    void Start()
    {
	    UKUnityThread.Init();
        // The api client is built once from Url right after this, so a later change to Url does
        // not create a new client.
        ClientConfig.ReadEnv("PRODUCTS_URL", s => Url = s);

        api = new ApiProducts(Url);
    }

    /// <summary>
    /// Carries no result value; on failure the returned Deferred is only rejected, and no error
    /// details are passed on.
    /// </summary>
    public Promises.Deferred ToggleActive(string sessionId, string itemId)
    {
        var d = new Promises.Deferred();
        api.ToggleActive(sessionId, itemId)
            .Done(() =>
            {
	            UKUnityThread.Run(() => d.Resolve());
            })
            .Fail(() =>
            {
	            UKUnityThread.Run(() => d.Reject());
            })
        ;
        return d;
    }

    public Promises.Deferred UnToken(string sessionId)
    {
        var d = new Promises.Deferred();

        api.UnToken(sessionId)
            .Done(() => { UKUnityThread.Run(() => d.Resolve()); })
            .Fail(() => { UKUnityThread.Run(() => d.Reject()); })
            ;

        return d;
    }

    /// <summary>
    /// On success the list from the api is handed to the caller unchanged; on failure the Deferred
    /// is rejected with no value.
    /// </summary>
    public Promises.Deferred<List<ApiProducts.Product>> GetProducts(string sessionId)
    {
        var d = new Promises.Deferred<List<ApiProducts.Product>>();
        api.GetProducts(sessionId)
            .Done(r =>
            {
	            UKUnityThread.Run(() => d.Resolve(r));
            })
            .Fail(() =>
            {
	            UKUnityThread.Run(() => d.Reject());
            })
        ;
        return d;
    }

    public Promises.Deferred<List<string>> GetFeatures(string sessionId)
    {
        var d = new Promises.Deferred<List<string>>();
        api.GetFeatures(sessionId)
            .Done(r =>
            {
	            UKUnityThread.Run(() => d.Resolve(r));
            })
            .Fail(() =>
            {
	            UKUnityThread.Run(() => d.Reject());
            })
        ;
        return d;
    }

    public Promises.Deferred<bool> IsAccountConnected(string sessionId)
    {
        var d = new Promises.Deferred<bool>();
        api.IsAccountConnected(sessionId)
            .Done(r =>
            {
	            UKUnityThread.Run(() => d.Resolve(r));
            })
            .Fail(() =>
            {
	            UKUnityThread.Run(() => d.Reject());
            })
        ;

        return d;
    }

    public Promises.Deferred<string> GetToken(string sessionId)
    {
        var d = new Promises.Deferred<string>();
        api.GetToken(sessionId)
            .Done(r =>
            {
	            UKUnityThread.Run(() => d.Resolve(r));
            })
            .Fail(() =>
            {
	            UKUnityThread.Run(() => d.Reject());
            })
        ;

        return d;
    }

}
