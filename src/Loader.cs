/*
 * Runs the client's loading sequence after joining a game: server info, the map, static balancing
 * data, the world scene, map spawning and the UI scene. It updates Progress between phases and
 * ProgressSub within them. All phases share errorHappened and canceled; each later phase runs only
 * while CheckForStopLoading is false, and the flags decide which callback ends the run. The map is
 * cached in local storage under a name built from its id and hash and is checked against that
 * hash. Additively loaded scenes are recorded so CleanupInGame can unload them after a failed or
 * canceled run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TalGameCommon.Data.Map;
using TalGameCommon.Data;
using System;

using PrilaRia;
using UnityEngine.SceneManagement;


using Promises;
using UnityEngine.UI;

using ExitGames.Client.Photon;

using BestHTTP;
using TalGameCommon.Utils;


public class Loader: UKUnitySingletonManuallyCreated<Loader>
{
    /// <summary>
    /// Overall progress from 0 to 1, set in fixed steps between phases; ProgressSub tracks the
    /// current scene load or download.
    /// </summary>
    public float Progress;
    public float ProgressSub;

    public string WorldScene;
    public string UiScene;

    /// <summary>
    /// Errors are sticky for one run: any phase may set this, and only CoLoading resets it.
    /// </summary>
    private bool errorHappened = false;
    private bool canceled = false;

    /// <summary>
    /// When set, map spawning is skipped; headless clients force it on.
    /// </summary>
    public bool DontLoadAndSpawnMap;

    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Loader));

    public void StartLoading(Action finished, Action error, Action cancel)
    {
        StartCoroutine(CoLoading(finished, error, cancel));
    }

    /// <summary>
    /// Filled by CoLoadScene, then unloaded and cleared by CleanupInGame.
    /// </summary>
    private List<string> loadedScenes = new List<string>();

    IEnumerator CoLoadScene(string sceneName)
    {
        ProgressSub = 0;

        AsyncOperation op = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

        // Polls every 0.1 seconds rather than every frame; ProgressSub follows the operation's
        // progress and is forced to 1 once the load is done.
        while (op.isDone == false)
        {

            ProgressSub = op.progress;

            yield return new WaitForSeconds(0.1f);
        }

        loadedScenes.Add(sceneName);

        ProgressSub = 1;
    }

    IEnumerator CoSpawn(Func<bool> funIsStopProgress)
    {
        // The spawner is used only once InGameRoot exists; the loop checks again each frame.
        while (InGameRoot.Instance == null)
        {
            yield return null;
        }

        MapSpawner spawner = MapSpawner.Instance;
        spawner.Map = PrilaRia.LoadingState.Instance.Map;
        spawner.enabled = true;

        // The stop check is handed to the spawner so that a cancel or disconnect can reach it
        // mid-spawn.
        yield return spawner.StartCoroutine(spawner.CoSpawnMap(funIsStopProgress));
    }

    bool CheckForStopLoading()
    {
        return canceled || CheckForDisconnectError();
    }

    bool CheckForDisconnectError()
    {
        // A missing Game, or one that has left the Loading state, counts as a disconnect and
        // latches errorHappened.
        if ( (Game.Instance == null) || ( Game.Instance.State != GameState.Loading ) )
        {
            errorHappened = true;
        }
        return errorHappened;
    }

    IEnumerator CoLoading(Action finished, Action error, Action cancel)
    {
        if (ClientConfig.Instance != null && ClientConfig.Instance.IsHeadless)
        {
            DontLoadAndSpawnMap = true;
        }
        // Flags are reset before the first yield so a new run does not inherit a previous failure.
        errorHappened = false;
        canceled = false;
        GC.Collect();

        // Collecting garbage first lets UnloadUnusedAssets release assets left over from the
        // previous session.
        yield return Resources.UnloadUnusedAssets();

        Progress = 0;
        ProgressSub = 0;

        Deferred<OperationResponse> pServerInfo = LoadingState.Instance.DeferredSendGetServerInfo(Game.Instance);
        yield return StartCoroutine(CoroutineTools.CoWaitForPromise(pServerInfo));
        if (pServerInfo.IsRejected)
        {
            errorHappened = true;
        }

        // The map is requested even if server info failed; the stop checks begin only after this
        // step.
        yield return StartCoroutine(CoReceiveMap());
        Progress = 0.2f;
        if (!CheckForStopLoading())
        {
            // load resources
            yield return StartCoroutine(this.CoReceiveStaticBalancingContainer());
        }

        Progress = 0.4f;

        if (!CheckForStopLoading())
        {
            if (!String.IsNullOrEmpty(WorldScene))
            {
                yield return StartCoroutine(CoLoadScene(WorldScene));
            }
        }

        Progress = 0.6f;

        if (!CheckForStopLoading() && !DontLoadAndSpawnMap)
        {
            // Skipped for headless clients or whenever DontLoadAndSpawnMap is set.
            yield return StartCoroutine(CoSpawn(CheckForStopLoading));
        }

        Progress = 0.9f;

        if (!CheckForStopLoading())
        {
            if (!String.IsNullOrEmpty(UiScene))
            {
                yield return StartCoroutine(CoLoadScene(UiScene));
            }
        }

        // wait until everything is fully loaded
        // then insert some more waiting time until all frame actions are through.
        for (int i = 0; i < 3; i++)
        {
            yield return new WaitForEndOfFrame();
        }

        ProgressSub = 1;
        Progress = 1;

        // Called once more for its side effect, so a disconnect during the final frame waits is
        // still reported as an error.
        CheckForStopLoading();

        GC.Collect();

        // Error takes priority over cancel; in both cases the scenes loaded so far are unloaded
        // before the callback runs.
        if (errorHappened || canceled)
        {
            CleanupInGame();

            if (errorHappened) 
            {
                error();
            } else if (canceled) 
            {
                cancel();
            }
        } else 
        {
            finished();
        }
    }

    IEnumerator CoReceiveStaticBalancingContainer()
    {
        var p = LoadingState.Instance.DeferredGetStaticBalancingContainer(Game.Instance);

        yield return StartCoroutine(CoroutineTools.CoWaitForPromise(p));

        if (p.IsRejected)
        {
            errorHappened = true;
        }

        // transfer to top level items manager
        var sbc = LoadingState.Instance.StaticBalancingContainer;
        // Items receives its definitions through a setter that rebuilds its id lookup, and every
        // translation key is copied into Tr.
        GlobalBalancing.Instance.StaticBalancingContainer = sbc;
        Items.Instance.ItemDefinitions = sbc.ItemDefinitions;
        Skills.Instance.SkillDefinitions = sbc.SkillDefinitions;

        if (sbc.Translations != null)
        {
            foreach (var kvp in sbc.Translations.KeyTextMap)
            {
                Tr.Set(kvp.Key, kvp.Value);
            }
        }

    }

    private string GetLocalMapFilename(MapInfo mi)
    {
        // For example, id 7 with hash 12345 gives "maps/7_12345", so a changed hash never reuses
        // an older file.
        string cacheFileName = String.Format("maps/{0}_{1}", mi.Id, mi.BinaryHash);
        return cacheFileName;
    }

    IEnumerator CoDownloadWithCache(MapInfo mi)
    {
        string localFilename = GetLocalMapFilename(mi);
        byte[] data = null;
        // The cache is used unless ForceRedownload is set. A load exception, or a hash mismatch
        // when BinaryHash is positive, falls through to a download.
        if (!mi.ForceRedownload && Storage.Instance.Exists(localFilename))
        {
            try
            {
                if (log.IsInfoEnabled)
                {
                    log.InfoFormat("try to load the map from local cache {0}", localFilename);
                }
                data = Storage.Instance.LoadBinary(localFilename);
                // A cached file whose hash does not match is ignored so the map is downloaded again.
                if (mi.BinaryHash > 0 && mi.BinaryHash != HashCalculator.Instance.Hash(data))
                {
                    data = null;
                }
            }
            catch (Exception ex)
            {
                if (log.IsErrorEnabled)
                {
                    log.Error(ex.Message);
                }
                data = null;
            }
        }

        if (data == null)
        {
            if (log.IsInfoEnabled)
            {
                log.InfoFormat("download map from {0}", mi.Url);
            }
            // The completion callback clears isRunning, and the coroutine polls it each frame; a
            // response that exists but failed also shows a popup there.
            bool isRunning = true;
            HTTPRequest request = new HTTPRequest(new Uri(mi.Url), delegate(HTTPRequest req, HTTPResponse res)
            {
                if (res!=null && !res.IsSuccess)
                {
                    UKMessenger.Broadcast("popup.show", String.Format("Failed downloading the map file from {0} .", mi.Url));
                }
                isRunning = false;
            });
            request.OnProgress += delegate(HTTPRequest originalRequest, long downloaded, long downloadLength)
            {
                // For example, 250 of 1000 bytes gives 0.25; a length of 0 gives 0 instead of
                // dividing by zero.
                ProgressSub = downloadLength > 0 ? (float)downloaded / downloadLength : 0;
            };
            request.Send();

            while (isRunning)
            {
                yield return null;
            }

            // Failure is judged on the finished request; it shows a popup, flags the error and
            // ends this coroutine.
            if (!request.IsEverythingFine())
            {
                UKMessenger.Broadcast("popup.show", String.Format("Failed downloading the map file from {0} . {1}", mi.Url, request.ReadableError()));
                if (log.IsErrorEnabled)
                {
                    log.Error(request.ReadableError());
                }
                errorHappened = true;
                yield break;
            }

            data = request.Response.Data;

            try
            {
                if (log.IsInfoEnabled)
                {
                    log.InfoFormat("try to store the map into local cache {0}", localFilename);
                }
                // A failed cache write is treated as fatal, not as a lost cache.
                Storage.Instance.SaveBinary(localFilename, data);
            }
            catch (Exception ex)
            {
                UKMessenger.Broadcast("popup.show", String.Format("Failed to store the downloaded map file from {0} . {1}", mi.Url, ex.Message));
                if (log.IsErrorEnabled)
                {
                    log.Error(ex.Message);
                }
                errorHappened = true;
                yield break;
            }
        }

        // Cached and downloaded data both pass this check; a BinaryHash that is not positive skips
        // it.
        if (mi.BinaryHash > 0)
        {
            uint hash = HashCalculator.Instance.Hash(data);
            if (mi.BinaryHash != hash)
            {
                if (log.IsErrorEnabled)
                {
                    log.Error("hash missmatch");
                }
                errorHappened = true;
                yield break;
            }
        }

        try
        {
            // Deserialization errors are logged and flagged rather than thrown, so CoLoading still
            // reaches its callbacks.
            LoadingState.Instance.Map = Data.Deserialize<Map>(data);
        }
        catch (Exception ex)
        {
            if (log.IsErrorEnabled)
            {
                log.Error(ex.Message);
            }
            errorHappened = true;
        }
    }

    IEnumerator CoReceiveMap()
    {
        // Clearing the map first makes null mean "not yet loaded" for the checks below.
        LoadingState.Instance.Map = null;
        Deferred<OperationResponse> pMapInfo = LoadingState.Instance.DeferredSendGetMapInfo(Game.Instance);
        yield return StartCoroutine(CoroutineTools.CoWaitForPromise(pMapInfo));
        if (pMapInfo.IsRejected)
        {
            errorHappened = true;
        }

        MapInfo mi = LoadingState.Instance.MapInfo;
        // Without map info, the run is flagged as an error.
        if (mi != null)
        {
            string cacheFileName = GetLocalMapFilename(mi);

            // If local storage fails its write check, this phase ends with a popup before any
            // cache read or download.
            if (!Storage.Instance.CheckIfWorking())
            {
                UKMessenger.Broadcast("popup.show", "Your local storage at\n\n" + Storage.Instance.UserReadableLocation() + "\n\nis not accessible. Please ensure that it is writable.\nYou can also try to delete it but this will reset all your local settings.");
                if (log.IsErrorEnabled)
                {
                    log.Error("basic storage write check failed");
                }
                errorHappened = true;

                yield break;
            }

            // The cached copy is used directly only when the hash is positive and matches.
            // Otherwise the map is fetched over HTTP through CoDownloadWithCache, or from the game
            // server.
            if (mi.BinaryHash>0 && Storage.Instance.Exists(cacheFileName))
            {
                byte[] data = Storage.Instance.LoadBinary(cacheFileName);
                uint hash = HashCalculator.Instance.Hash(data);
                if (mi.BinaryHash == hash)
                {
                    Debug.Log("found local cached version of map");
                    LoadingState.Instance.Map = Data.Deserialize<Map>(data);
                }
            }

            if (LoadingState.Instance.Map == null)
            {
                if (mi.IsDownloadable)
                {
                    yield return StartCoroutine(CoDownloadWithCache(mi));
                }
                else
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("download map from gameserver");
                    }
                    Deferred<OperationResponse> pMap = LoadingState.Instance.DeferredSendGetMap(Game.Instance);
                    yield return StartCoroutine(CoroutineTools.CoWaitForPromise(pMap));
                    if (pMap.IsRejected)
                    {
                        errorHappened = true;
                    }
                    else
                    {
                        try
                        {
                            // After the server request, whatever LoadingState.Instance.Map holds
                            // is serialized and saved under the cache name; a failed save flags an
                            // error.
                            byte[] data = Data.Serialize(LoadingState.Instance.Map);
                            Storage.Instance.SaveBinary(cacheFileName, data);
                        }
                        catch (Exception ex)
                        {
                            if (log.IsErrorEnabled)
                            {
                                log.Error(ex.Message);
                            }
                            errorHappened = true;
                            yield break;
                        }
                    }
                }
            }
        }
        else
        {
            errorHappened = true;
        }
    }

    public void CancelLoading()
    {
        Debug.Log("cancel loading");
        // Only sets the flag: the current phase finishes, and the checks that follow skip the
        // rest.
        canceled = true;
    }

    public void CleanupInGame()
    {
        foreach (string sceneName in loadedScenes)
        {
            SceneManager.UnloadScene(sceneName);
        }
        loadedScenes.Clear();
    }
}
