/*
 * Reacts to two messenger events. A client_custom text of "show_server_list" opens the shard list
 * window, and losing the local controlled character disconnects the session and then releases the
 * character.
 */
using UnityEngine;
using ExitGames.Client.Photon;
using TalGame.Common.Api;
using TalGameCommon.Utils;

public class ClusterManager : MonoBehaviour
{
    public string LangHelp;

    void Start()
    {
        UKMessenger.AddListener<string>( "client_custom", this.gameObject, ( string text ) =>
        {
            if ( text == "show_server_list" )
            {
                // The open check stops repeated requests from stacking duplicate "server_list"
                // windows.
                if ( !UKUnitySingletonManuallyCreated<GeneralWindowManager>.Instance.IsOpen( "server_list" ) )
                {
                    UKUnitySingletonManuallyCreated<GeneralWindowManager>.Instance.Open( "server_list", "Select shard", Tr._( this.LangHelp ), "ShardListPopupContent" );
                }
            }
        } );

        UKMessenger.AddListener( "local_controlled.deassigned", this.gameObject, () =>
        {
            UKUnitySingletonManuallyCreated<Session>.Instance.Disconnect();
            OutOfGameMenu.Instance.TriggerReleaseCharacter();
        } );
    }
}
