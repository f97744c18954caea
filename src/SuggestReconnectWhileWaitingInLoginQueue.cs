/*
 * Every CheckTimeout seconds, starting one interval after Start, looks for a way to join a server
 * with an empty queue while the character is not on any server. If there is one, it offers a
 * yes/no popup that disconnects the session. It fetches the cluster's servers, then the session's
 * characters. It keeps servers in the right group, excluding the current server id: non-tutorial
 * servers if the character has played the tutorial, tutorial servers otherwise. The popup opens
 * only if one of those servers has Queue 0, no other yes/no popup is open and PopupTimeout seconds
 * have passed since the last popup.
 */
using System.Linq;
using PrilaRia;
using TalGame.Common.Api;
using TalGameCommon.Utils;
using UnityEngine;

public class SuggestReconnectWhileWaitingInLoginQueue : MonoBehaviour
{
    public float CheckTimeout = 60f;
    public float PopupTimeout = 180f;

    /// <summary>
    /// Starting at float.MinValue makes Time.time minus it huge, so the first eligible check can
    /// show the popup at once.
    /// </summary>
    private float lastPopupTime;
    
    private void Start()
    {
        lastPopupTime = float.MinValue;
        // Invoked by name, so renaming Check breaks the schedule.
        InvokeRepeating("Check", CheckTimeout, CheckTimeout);
    }
    
    private void Check()
    {
        // Without a config this pass is skipped; the next repeat tries again.
        if (UKUnitySingletonManuallyCreated<ClientConfig>.Instance == null)
        {
            return;            
        }
        var config = UKUnitySingletonManuallyCreated<ClientConfig>.Instance;
        var apiCluster = new ApiCluster(config.UrlApiCluster);
        var clusterId = UKUnitySingletonManuallyCreated<NewSession>.Instance.ClusterId;
        var currentServerId = UKUnitySingletonManuallyCreated<NewSession>.Instance.ServerId;
        var charId = UKUnitySingletonManuallyCreated<NewSession>.Instance.ClusterCharacterId;
        UKUnitySingletonManuallyCreated<DataServiceServers>.Instance.GetServersByCluster(clusterId, false, false)
            .Done(servers =>
            {
                // Characters are requested only after the server list arrives; a failure at either
                // step logs an error and ends this pass without a popup.
                apiCluster.GetCharacters(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId, clusterId)
                    .Done(chars =>
                    {
                        var currentChar = chars.FirstOrDefault(it => it.Id == charId);
                        if (currentChar != null)
                        {
                            // Only a character with no CurrentServerId qualifies for the
                            // suggestion.
                            if (string.IsNullOrEmpty(currentChar.CurrentServerId))
                            {
                                var serverCandidates = servers.Where(
                                        it => currentChar.HasPlayedTutorial ? 
                                            it.Group != config.TutorialServerGroup: 
                                            it.Group == config.TutorialServerGroup)
                                    .Where(it => it.AppId != currentServerId);
                                // At least one remaining candidate must report an empty queue.
                                if (serverCandidates.Where(it => it.Queue == 0).ToArray().Length > 0)
                                {
                                    // A null open id means no yes/no popup is currently shown, so
                                    // this one never stacks on another.
                                    if (UKUnitySingletonManuallyCreated<UnityUIPopupYesNo>.Instance.GetOpenId() == null)
                                    {
                                        // lastPopupTime changes only when a popup is shown; with
                                        // the defaults, checks run every 60 s but popups appear at
                                        // most every 180 s.
                                        if (Time.time - lastPopupTime > PopupTimeout)
                                        {
                                            lastPopupTime = Time.time;
                                            UKUnitySingletonManuallyCreated<UnityUIPopupYesNo>.Instance.Open(
                                                "changeserver",
                                                Tr._(
                                                    "INGAME_UI.GO_TO_ANOTHER_SERVER"),
                                                Tr._(
                                                    "INGAME_UI.SWITCH_SERVER_WITHOUT_QUEUE_QUESTION"),
                                                Tr._(
                                                    "INGAME_UI.YES"),
                                                Tr._(
                                                    "INGAME_UI.NO_KEEP_WAITING"),
                                                () =>
                                                {
                                                    // Yes disconnects the session; no action is passed
                                                    // for the other answer.
                                                    UKUnitySingletonManuallyCreated<Session>.Instance.Disconnect();
                                                }, null);
                                        }
                                    }
                                }
                            }
                        }
                    })
                    .Fail(() => { Debug.LogError("failed to get characers"); });
            })
            .Fail(() => { Debug.LogError("failed to get servers"); });
    }
}
