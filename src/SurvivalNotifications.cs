/*
 * Shows one-time survival popups by broadcasting "popup.show". Once a second it works out the
 * whole minutes left until the main controlled body's thirst deadline. At 25, 15, 5 and 0 minutes
 * it warns once, remembering each warning with a flag in Storage keyed by server and character. On
 * each "ko.self" message it raises a stored knockout count and shows popups at counts 1, 3 and 5,
 * except on tutorial-group servers.
 */
using log4net;
using System.Linq;
using TalGame.Common.Api;
using TalGameCommon.Data;
using TalGameCommon.Utils;
using UnityEngine;

/// <summary>
/// this is an survival pve mode notification manager.
/// </summary>
public class SurvivalNotifications : MonoBehaviour
{
    private static readonly ILog log = LogManager.GetLogger(typeof (SurvivalNotifications));
    
    /// <summary>
    /// Stays false until the server lookup succeeds, so knockouts before then, or after a failed
    /// lookup, still count and can show popups.
    /// </summary>
    private bool isTutorialServer;
    
    private void Start()
    {
        // Checked once immediately and then every second; the method is invoked by name.
        InvokeRepeating("CheckThirst", 1f, 1f);
        CheckThirst();
        
        UKMessenger.AddListener("ko.self", gameObject, CheckKoPopup);
        UKUnitySingletonManuallyCreated<DataServiceServers>.Instance.GetServerByAppId(UKUnitySingletonManuallyCreated<NewSession>.Instance.ServerId)
            .Done(server =>
            {
                isTutorialServer = server.Group == UKUnitySingletonManuallyCreated<ClientConfig>.Instance.TutorialServerGroup;
            })
            .Fail(() =>
            {
                log.Warn($"failed to get tutorial server flag so we handle this server as a non tutorial server and show ko popups.");
            });
    }

    private void CheckKoPopup()
    {
        if (isTutorialServer)
        {
            return;
        }
        // An inactive object neither counts the knockout nor shows a popup.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        var key = FlagKey("kos");
        // The count starts at 0 and is persisted, so it accumulates across sessions for the same
        // server and character; counts other than 1, 3 and 5 show nothing.
        var num = StorageHelper.DataLoad(Storage.Instance, key, 0);
        num++;
        StorageHelper.DataSave(Storage.Instance, key, num);
        if (num == 1)
        {
            UKMessenger.Broadcast("popup.show", Tr._("POPUP.LIMITED_LIVES_1"));
        }
        if (num == 3)
        {
            UKMessenger.Broadcast("popup.show", Tr._("POPUP.LIMITED_LIVES_3"));
        }
        if (num == 5)
        {
            UKMessenger.Broadcast("popup.show", Tr._("POPUP.LIMITED_LIVES_5"));
        }
    }
    
    private void CheckThirst()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        var minutes = GetMinutesUntilThirstDeath();
        // Thresholds match exact minute values; a threshold already passed before this component
        // started, for example when joining with 10 minutes left, never fires for 25 or 15.
        if (minutes == 25 && !HasFlag("thirst25"))
        {
            SetFlag("thirst25");
            UKMessenger.Broadcast("popup.show", Tr._("POPUP.THIRST_25"));
        }
        if (minutes == 15 && !HasFlag("thirst15"))
        {
            SetFlag("thirst15");
            UKMessenger.Broadcast("popup.show", Tr._("POPUP.THIRST_15"));
        }
        if (minutes == 5 && !HasFlag("thirst5"))
        {
            SetFlag("thirst5");
            UKMessenger.Broadcast("popup.show", Tr._("POPUP.THIRST_5"));
        }
        if (minutes == 0 && !HasFlag("thirst0"))
        {
            SetFlag("thirst0");
            UKMessenger.Broadcast("popup.show", Tr._("POPUP.THIRST_0"));
        }
    }

    /// <summary>
    /// Prefixing with the server-character id keeps flags and counts separate for each character on
    /// each server.
    /// </summary>
    private string FlagKey(string id)
    {
        return UKUnitySingletonManuallyCreated<NewSession>.Instance.UniqueServerCharacterId() + "_" + id;
    }

    private void SetFlag(string id)
    {
        // Only the key's existence is checked; the stored text is just the id.
        Storage.Instance.SaveText(FlagKey(id), id);
    }
    
    private bool HasFlag(string id)
    {
        return Storage.Instance.Exists(FlagKey(id));
    }

    private int GetMinutesUntilThirstDeath()
    {
        if (UKUnitySingletonManuallyCreated<LocalControlledManager>.Instance != null)
        {
            var bodyState = UKUnitySingletonManuallyCreated<LocalControlledManager>.Instance.GetMainControlledBodyState();
            if (bodyState != null)
            {
                var time = UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance != null
                    ? (float)UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance.GameTimeLocalExtrapolated
                    : Time.time;
                // Minutes are rounded up, so 61 s left gives ceil(1.017) = 2; a deadline that is
                // reached or past gives 0.
                var m = Mathf.CeilToInt((bodyState.ThirstUntilGameTime - time) / 60);
                return Mathf.Max(0, m);
            }
        }
        // With no manager or no body, returns int.MaxValue, which matches no threshold.
        return int.MaxValue;
    }

}
