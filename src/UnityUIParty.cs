/*
 * Party panel that asks the server for the current party, lists its member names with the local
 * player's own name flagged, and enables the leave button only while a party is reported. Request
 * runs once on Start, then every RefreshTimeout seconds, on each "ev.party_chat" message while the
 * panel is active in the hierarchy, and one second after a leave is sent.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using PrilaRia;
using TalGameCommon.Utils;
using Promises;
using TalGameCommon.Data;
using TalGameCommon;
using SwordData = TalGameCommon.Data.SwordInfo;
using UnityEngine.Serialization;


public class UnityUIParty : MonoBehaviour
{
	public float RefreshTimeout = 60.0f;
	
	public InputField InputInvite;
	public UnityUIPartyMemberList MemberList;
	public Button ButtonLeave;

	public void Invite()
	{
		InGameState.Instance.SendPartyInvite(Game.Instance, InputInvite.text);
	}

	public void Leave()
	{
		InGameState.Instance.SendPartyLeave(Game.Instance);
		Invoke("Request", 1.0f);
	}
	
	void Start()
	{
		// The leave button stays disabled until a reply reports party members.
		ButtonLeave.interactable = false;
		
		Request();
		// With the default of 60, the first repeat comes 60 seconds after Start and then every 60
		// seconds.
		InvokeRepeating("Request", RefreshTimeout, RefreshTimeout);
		
		UKMessenger.AddListener<string, string>("ev.party_chat", gameObject, (string nick, string text) =>
		{
			if (this.gameObject.activeInHierarchy)
			{
				this.Request();
			}
		});
	}
	
	void Request()
	{
		// Skips the request while there is no game, local character or body; the next scheduled
		// call tries again.
		if (Game.Instance == null || LocalControlled.Instance == null || LocalControlled.Instance.GetBody() == null)
		{
			return;
		}
		InGameState.Instance.DeferredSendGetParty(Game.Instance).IfNull(this.gameObject).Done(response =>
		{
			// The null checks are repeated because the reply arrives later; a null name flags no
			// entry as self.
			string selfName = LocalControlled.Instance != null && LocalControlled.Instance.GetBody() != null ? LocalControlled.Instance.GetBody().Name : null;
			PartyInfo info = response.Payload<PartyInfo>();
			if (info != null && info.MemberNames != null)
			{
				if (MemberList != null)
				{
					MemberList.List.Set = info.MemberNames.Select(it =>
		            {
		                return new UnityUIPartyMemberList.Entry()
		                {
		                	Name = it,
							IsSelf = it == selfName,
						};
		            }).ToList();
				}
				
				if (ButtonLeave != null)
				{
					ButtonLeave.interactable = true;
				}
			}
			else
			{
				// A reply without party info or member names clears the list and disables leaving.
				if (MemberList != null)
				{
					MemberList.List.Set = new List<UnityUIPartyMemberList.Entry>();
				}
				
				if (ButtonLeave != null)
				{
					ButtonLeave.interactable = false;
				}
			}
        }).Fail(() =>
        {
            Debug.LogError("error receiving party information");
        });
	}
}
