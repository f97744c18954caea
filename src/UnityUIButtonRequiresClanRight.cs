/*
 * Keeps a Button interactable only while the local player's clan grants the chosen clan right,
 * checking again every frame in Update.
 */
using TalGameCommon.Data.Clan;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class UnityUIButtonRequiresClanRight : MonoBehaviour
{
    public TalGameCommon.Data.Clan.Clan.ClanRight Right;
    Button button;

    public int ClanId
    {
        get
        {
            // Returns 0 when there is no local controller or body, and Update passes that id to
            // the clan lookup.
            if (UKUnitySingletonManuallyCreated<LocalControlled>.Instance != null
            && UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody() != null)
            {
                return UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody().ClanId;
            }
            else
            {
                return 0;
            }
        }
    }

    void Awake()
    {
        button = GetComponent<Button>();
    }

    void Update()
    {
        bool right = false;
        // A missing clan service or an unknown clan leaves right false, so the button becomes
        // disabled rather than keeping its last state.
        if (UKUnitySingletonManuallyCreated<DataServiceClans>.Instance != null)
        {
            TalGameCommon.Data.Clan.ClanInfo clan = UKUnitySingletonManuallyCreated<DataServiceClans>.Instance.GetClan(ClanId);
            if (clan != null)
            {
                right = clan.HasRight(Right);
            }
        }
        button.interactable = right;
    }
}
