/*
 * Character creation screen. The toggles and inputs write the name and two flags into public
 * fields. Reset clears the inputs, toggles and extra objects each time the screen is shown.
 * CreateCharacter sends those fields, together with the current session and cluster ids, to the
 * cluster API. On success it joins the game with the returned character id. On failure it shows a
 * translated error popup.
 */
using log4net;
using TalGame.Common.Api;
using TalGameCommon.Utils;
using UnityEngine;
using UnityEngine.UI;
using Time = UnityEngine.Time;
using Tr = TalGameCommon.Utils.Tr;

public class UnityUICreateCharacter : MonoBehaviour
{
    private static readonly ILog log = LogManager.GetLogger(typeof(UnityUICreateCharacter));

    public string CreateCharacterName;
    public bool CreateIsFriendly;
    public bool CreateIsLookingForClan;

    private ApiCluster apiCluster;

    public GameObject[] GameObjects;
    public InputField[] InputFields;
    public Toggle[] Toggles;

    private void Start()
    {
        // The API client is built once from the configured cluster URL and reused for every
        // creation request.
        apiCluster = new ApiCluster(ClientConfig.Instance.UrlApiCluster, null);
    }

    private void OnScreenShow()
    {
        Reset();
    }

    public void Reset()
    {
        foreach (var input in InputFields)
        {
            input.text = "";
        }
            
        foreach (Toggle toggle in Toggles)
        {
            // Each toggle is assumed to belong to a ToggleGroup. The group's allowSwitchOff is
            // briefly set to true so that the group's last active toggle can be turned off, and
            // then the old setting is restored.
            bool allowSwitchOffBefore = toggle.group.allowSwitchOff;
            toggle.group.allowSwitchOff = true;
            toggle.isOn = false;
            toggle.group.allowSwitchOff = allowSwitchOffBefore;
        }
        
        foreach (var go in GameObjects)
        {
            go.SetActive(false);
        }
    }

    public void CreateCharacter()
    {
        #region TEMP-IMPLEMENTATION

        // A missing cluster id logs an error and shows a popup, but the method does not return, so
        // the request below is still sent.
        if (string.IsNullOrEmpty(NewSession.Instance.ClusterId))
        {
            log.ErrorFormat("missing cluster id on character creation");
            UKMessenger.Broadcast("popup.show",
                Tr._("Something is totally off. Please restart your client. Sorry."));
        }
        
        #endregion

        apiCluster
               .CreateCharacter(
                    NewSession.Instance.SessionId,
                    NewSession.Instance.ClusterId,
                    new ApiClusterSync.CharacterCreation
                    {
                        Name = CreateCharacterName,
                        IsFriendly = CreateIsFriendly,
                        IsLookingForClan = CreateIsLookingForClan
                    }
                )
               .Done(characterId =>
                    {
                        bool shouldSave = true;
                        
                        string lastClusterId = "";
                        
                        // The join is always saved and passes an empty previous cluster id.
                        UnityUIClusterCharacter.Join(characterId, NewSession.Instance.ClusterId, lastClusterId, shouldSave);
                    }
                )
               .Fail(() =>
                    {
                        UKMessenger.Broadcast("popup.show", Tr._("ERROR.CHAR_CREATION_FAILED"));
                    }
                );
    }

    /// <summary>
    /// SetFriendly and SetLookingForClan only store the toggle state. Nothing is sent until
    /// CreateCharacter.
    /// </summary>
    public void SetFriendly(bool status)
    {
        CreateIsFriendly = status;
    }
    
    public void SetLookingForClan(bool status)
    {
        CreateIsLookingForClan = status;
    }
}
