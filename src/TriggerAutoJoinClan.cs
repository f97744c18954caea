using UnityEngine;


public class TriggerAutoJoinClan : MonoBehaviour
{
    /// <summary>
    ///     Message to trigger UI element to show (popup)
    /// </summary>
    public string MessageOpenPopup = "clan_auto_join_popup";
    public string DontOpenPlayerPrefKey = "dont_show_autojoin";
    
    private void Start()
    {
        // Shows the popup after every even knock-out count, e.g. 2, 4, 6.
        UKMessenger.AddListener<int>("sessionstats.ko", gameObject, deaths => {
            if(deaths % 2 == 0)
                this.Trigger();
        });
        UKMessenger.AddListener<int>("sessionstats.hours", gameObject, hours => { 
            // Only the first three reported hours trigger the popup.
            if(hours == 1 || hours == 2 || hours == 3)
                this.Trigger(); 
        });
        UKMessenger.AddListener<bool>("sessionstats.start", gameObject, isTutorial => {
            if(!isTutorial)
                this.Trigger();
        });
    }

    /// <summary>
    /// Broadcasts only when a body exists, the player has not opted out and ClanId is 0, meaning no
    /// clan.
    /// </summary>
    private void Trigger()
    {
        if (UKUnitySingletonManuallyCreated<LocalControlled>.Instance == null ||
            UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody() == null)
            return;
        
        // Don't open it if user turned dialog off   
        if (UKPlayerPrefs.GetBool(DontOpenPlayerPrefKey, false))
            return;

        // Check user has clan or not and broadcast event if has not
        if (UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody().ClanId == 0)
            UKMessenger.Broadcast(this.MessageOpenPopup);
    }
}
