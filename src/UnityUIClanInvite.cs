/*
 * Shows a clan invitation prompt and forwards the player's answer. The prompt hides itself in
 * Awake. SetInvite stores the clan id, formats the translated text with the clan name and shows
 * the prompt. Accept and Decline send an answer only for a nonzero id and hide the prompt either
 * way.
 */
using UnityEngine;
using TMPro;
using TalGameCommon.Utils;

public class UnityUIClanInvite : MonoBehaviour
{
    public UnityUIGameInterface GameInterfaceRead;
    public UnityUIGameInterfaceWrite GameInterfaceWrite;

    public GameObject Close;
    public TextMeshProUGUI Description;
    public GameObject Buttons;

    public string LangClanInvite;
    public string LangAnswer;

    private int clanId;
    private void Awake()
    {
        gameObject.SetActive(false);
    }

    public void SetInvite(int id, string name)
    {
        clanId = id;
        UnityUIHelper.SetTextFormat(Description, Tr._(LangClanInvite), name);
        gameObject.SetActive(true);
    }

    public void Accept()
    {
        if (clanId != 0)
        {
            GameInterfaceWrite.AcceptInvite(clanId);
        }
        gameObject.SetActive(false);
    }

    public void Decline()
    {
        if (clanId != 0)
        {
            GameInterfaceWrite.DeclineInvite(clanId);
        }
        gameObject.SetActive(false);
    }
}
