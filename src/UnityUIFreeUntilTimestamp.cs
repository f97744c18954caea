/*
 * Shows a panel with the end of the account's free period, fetched for the current session, and
 * hides it when there is none. Login, leaving the in-game state and enabling the object start a
 * request. Logout and entering the in-game state hide the panel. Each request hides the panel and
 * stops running coroutines before starting a new one.
 */
using System.Collections;
using PrilaRia;
using TalGameCommon.Utils;
using TMPro;
using UnityEngine;

// Shows free period if applicable
public class UnityUIFreeUntilTimestamp : MonoBehaviour
{
    public GameObject ShowPanel;
    public TextMeshProUGUI Text;

    private void Start()
    {
        Hide();

        UKMessenger.AddListener("session.login.ok", gameObject, delegate () { ShowIfNecessary(); });
        UKMessenger.AddListener("session.logout.ok", gameObject, delegate () { Hide(); });

        // Hide when entering ingame, needed for mobiles
        UKMessenger.AddListener<GameState>("state.enter", gameObject, delegate(GameState gameState)
        {
            if (gameState == GameState.InGame)
            {
                Hide();
            } 
        });

        // Show when leaving ingame, needed for mobiles
        UKMessenger.AddListener<GameState>("state.leave", gameObject, delegate(GameState gameState)
        {
            if (gameState == GameState.InGame)
            {
                ShowIfNecessary();
            } 
        });
    }

    private void OnEnable()
    {
        ShowIfNecessary();
    }

    private void ShowIfNecessary()
    {
        // StartCoroutine needs an active object, and the request needs a session id, so otherwise
        // nothing happens.
        if ((!gameObject.activeInHierarchy) || (UKUnitySingletonManuallyCreated<NewSession>.Instance == null))
        {
            return;
        }

        Hide();
        StopAllCoroutines();
        StartCoroutine(CoRequestAndShow());
    }

    /// <summary>
    /// The callbacks are attached before waiting, so the coroutine only keeps running until the
    /// promise settles.
    /// </summary>
    private IEnumerator CoRequestAndShow()
    {
        // Show free until time stamp
        Promises.Deferred<int> promiseFreeUntilTs = UKUnitySingletonManuallyCreated<AccountRestApi>.Instance.GetFreeUntilTs(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId);
        promiseFreeUntilTs.Done(delegate (int timestamp) 
        {
            // A zero or negative timestamp means no free period. A failure only logs, and the
            // panel stays hidden from ShowIfNecessary.
            if (timestamp <= 0)
            {
                Hide();
            }
            else
            {
                Show(timestamp);
            }
        }).Fail(delegate () 
        {
            Debug.LogError("free time failed");
        });

        yield return StartCoroutine(CoroutineTools.CoWaitForPromise(promiseFreeUntilTs));
    }

    private void Show(int timestamp)
    {
        ShowPanel.SetActive(true);
        // Fills the translated template with the timestamp formatted by TimeUtils.FormatNice.
        UnityUIHelper.SetTextFormat(Text, Tr._("MENU.FREE_TRIAL_PERIOD_ENDS"), TimeUtils.FormatNice(timestamp));
    }

    private void Hide()
    {
        ShowPanel.SetActive(false);
    }
}
