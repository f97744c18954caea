/*
 * A row in the clan recruiting list that keeps the clan record the list hands it and reacts to the
 * row's buttons. DoMore closes any details window the parent recruiting panel already has open. It
 * then opens the edit view or the read-only view, chosen by IsCurrentClan, and stores the new
 * window as the panel's OpenedWindow. DoJoin accepts the clan's invite and closes the enclosing
 * window. DoApply asks for a message and whispers it to the clan's leader and recruiters.
 */
using Promises;
using PrilaRia;
using TalGameCommon.Utils;
using TalGame.Common.Api;
using UnityEngine;
using UnityEngine.UI;

public class UnityUIClanRecruitingEntry : MonoBehaviour {
	public string LangHelp;

	public TMPro.TextMeshProUGUI Name;
	public TMPro.TextMeshProUGUI Server;
	public GameObject Languages;
	public TMPro.TextMeshProUGUI PrimeTime;
	public TMPro.TextMeshProUGUI CharacterCount;
	public TMPro.TextMeshProUGUI TextAction;
	public Button ButtonAction;
	public Button ButtonJoin;
	public Button ButtonApply;
	public Button ButtonClosed;

	public GameObject Spacer;
	public GameObject Row;
	public GameObject[] Flags;
	public Image[] Backgrounds;
	public bool IsCurrentClan;
	public bool IsRegistered;

	public ApiFinderSync.ClanEntry Data;

	public void DoMore() {
		// Without a UnityUIClanRecruiting ancestor the click does nothing.
		UnityUIClanRecruiting recruiting = GetComponentInParent<UnityUIClanRecruiting>();
		if (recruiting != null) {
			// Closing the previous window first means the panel tracks at most one details window
			// at a time.
			if (recruiting.OpenedWindow != null) {
				recruiting.OpenedWindow.Close();
			}

			GameObject obj = Object.Instantiate(UKUnitySingletonManuallyCreated<UnityUITemplates>.Instance.GetByName(IsCurrentClan ? "ClanRecruitingDetailsEdit" : "ClanRecruitingDetails"));
			UnityUIProperties props = obj.GetComponent<UnityUIProperties>();

			string analyticsEventGroup = IsCurrentClan ? "clan_details_edit" : "clan_details";
			recruiting.OpenedWindow = UKUnitySingletonManuallyCreated<UnityUIWindowManager>.Instance.CreateWindow(props, Tr._(IsCurrentClan ? "Edit Clan Details" : "Clan Details"), null, Tr._(LangHelp), "WindowDefault", obj, analyticsEventGroup);

			if (IsCurrentClan) {
				// Only the edit view gets the panel and IsRegistered, which the list sets from
				// IsDataAvailable.
				obj.GetComponent<UnityUIClanDetailsEdit>().InitDetails(recruiting, Data, IsRegistered);
			} else {
				obj.GetComponent<UnityUIClanDetails>().InitDetails(Data);
			}
		}
	}

	public void DoJoin() {
		InGameState.Instance.SendClanAcceptInvite(UKUnitySingletonManuallyCreated<Game>.Instance, Data.ClanId);
		GetComponentInParent<UnityUIWindow>().Close();
	}

	public void DoApply() {
		// If the popup singleton is not present, the click has no effect.
		if (UKUnitySingletonManuallyCreated<UnityUIPopupText>.Instance != null) {
			UKUnitySingletonManuallyCreated<UnityUIPopupText>.Instance.Open(
				"whisper_clan",
				Tr._("Whisper Leader / Recruiter"),
				string.Format(Tr._("Send a message directly to the leader and all recruiters of the clan \"{0}\"."), Data.Name),
			(inputValue) => {
				// The callback runs only when the popup hands back input, and sends that text as
				// entered.
				InGameState.Instance.SendFinderClanWhisper(UKUnitySingletonManuallyCreated<Game>.Instance, Data.ClanId, inputValue);
			}, null, "");
		}
	}
}
