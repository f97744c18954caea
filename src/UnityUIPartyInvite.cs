/*
 * Party invitation dialog. SetInvite stores the party id, fills in the translated invite text with
 * the inviter's name, and shows the dialog. Accept sends the acceptance for that id and hides the
 * dialog, while Decline only hides it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using PrilaRia;
using TalGameCommon.Utils;

public class UnityUIPartyInvite : MonoBehaviour
{
	public UnityUIGameInterface GameInterfaceRead;
	public UnityUIGameInterfaceWrite GameInterfaceWrite;
	
	public GameObject Close;
	public TextMeshProUGUI Description;
	public GameObject Buttons;
	
	public string LangPartyInvite;
	public string LangAnswer;

	int partyId = 0;
	
	void Awake()
	{
		// The dialog hides itself at load, so it stays invisible until an invite arrives.
		gameObject.SetActive(false);
	}
	
	public void SetInvite(int id, string name)
	{
		partyId = id;
		UnityUIHelper.SetTextFormat(Description, Tr._(LangPartyInvite), name);
		gameObject.SetActive(true);
	}
	
	public void Accept()
	{
		// An id of 0 means no invite was set, so nothing is sent.
		if (partyId != 0)
		{
			InGameState.Instance.SendPartyAcceptInvite(Game.Instance, partyId);
		}
		gameObject.SetActive(false);
	}
	
	public void Decline()
	{
		gameObject.SetActive(false);
	}
}
