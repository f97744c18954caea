/*
 * Start runs as a coroutine. It sets up the BestHTTP client, background running and the frame rate
 * limit, then additively loads SceneToLoad if it is set and destroys the listed objects once that
 * load finishes. After one second it asks Storage whether it works and shows a popup with the
 * storage location if it does not.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

public class Bootstrap : MonoBehaviour
{
    public bool               RunInBackground;
    public int                FpsLimit;
    public string             SceneToLoad;
    public List<GameObject>   DestroyAfterLoading;

    private IEnumerator Start()
    {
        BestHTTP.HTTPManager.Setup();
        BestHTTP.HTTPManager.IsCachingDisabled = true;
        BestHTTP.HTTPManager.ConnectTimeout = TimeSpan.FromSeconds(120);
        BestHTTP.HTTPManager.MaxConnectionIdleTime = TimeSpan.FromSeconds(120);
        // Whole requests may take up to 30 minutes, while connecting and idle connections are
        // limited to 120 seconds.
        BestHTTP.HTTPManager.RequestTimeout = TimeSpan.FromSeconds(30 * 60);

        Application.runInBackground = this.RunInBackground;

        if (UKCommandLineHelper.HasParameter(Environment.GetCommandLineArgs(), "--no-fps-limit"))
        {
            // -1 makes Unity use the platform's default frame rate instead of the configured
            // limit.
            this.FpsLimit = -1;
        }

        Application.targetFrameRate = this.FpsLimit;

        if (!String.IsNullOrEmpty(this.SceneToLoad))
        {
            AsyncOperation asyncOp = SceneManager.LoadSceneAsync(this.SceneToLoad, LoadSceneMode.Additive);

            // Yields one frame at a time until the load is done, so the objects are destroyed only
            // after the new scene is in place.
            while (!asyncOp.isDone)
            {
                yield return null;
            }

            if (this.DestroyAfterLoading != null)
            {
                foreach (var item in this.DestroyAfterLoading)
                {
                    // Unity's null test skips both null entries and objects that are already
                    // destroyed.
                    if (item != null)
                    {
                        Destroy(item);
                    }
                }
            }
        }

        //Give Singletons some time to load
        yield return new WaitForSeconds(1f);
        if (!Storage.Instance.CheckIfWorking())
        {
            UKMessenger.Broadcast("popup.show",
                String.Format("Your local storage at\n\n{0}\n\nis not accessible. Please ensure that it is writable.\nYou can also try to delete it but this will reset all your local settings.",
                              Storage.Instance.UserReadableLocation()));
        }
    }
}
