/*
 * Opens a general window when a client_custom message equal to ClientCustomMessage arrives or, if
 * MessengerMessage is set, when that message is broadcast.
 */
using UnityEngine;
using PrilaRia;

public class OpenWindowOnClientCustomMessage : MonoBehaviour {
	public string LangWindowTitle;
	public string LangHelp;
	public string Template;
	public string ClientCustomMessage;
	public string MessengerMessage;

	void Start () {
		UKMessenger.AddListener<string>("client_custom", gameObject, delegate(string text) {
			if (text == ClientCustomMessage) {
				Open();
			}
		});

		if (!string.IsNullOrEmpty(MessengerMessage)) {
			UKMessenger.AddListener(MessengerMessage, gameObject, delegate() {
				Open();
			});
		}
	}

	public void Open() {
		if (GeneralWindowManager.Instance == null)
			return;	

		var pseudoTemplate = "ccm_" + ClientCustomMessage;
		// A window already open under this key is closed first, so the call below opens it anew.
		if (GeneralWindowManager.Instance.IsOpen(pseudoTemplate)) {
			GeneralWindowManager.Instance.Close(pseudoTemplate);
		}

		GeneralWindowManager.Instance.Open(pseudoTemplate, LangWindowTitle, LangHelp, Template);
	}
}
