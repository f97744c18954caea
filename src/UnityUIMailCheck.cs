/*
 * Checks whether the current session has a registered email and lets the user submit one. While
 * its screen is shown, a coroutine polls the email service every three seconds. Once an email
 * exists it advances the out-of-game menu state machine; otherwise it reveals the entry panel.
 * SendVerification stores the newsletter choice and then the email, reporting each result through
 * popups.
 */
using UnityEngine;
using UnityEngine.UI;
using Promises;
using System.Collections;
using TalGameCommon.Utils;
using System;

public class UnityUIMailCheck : MonoBehaviour {

	public InputField InputMail0;
	public InputField InputMail1;
	public Toggle ToggleNewsletterAlpha;
	public Toggle ToggleNewsletterAll;

	private UnityUIScreen screen;

	public GameObject Panel;

	// Use this for initialization
	private void Start () {
		UKDIResolve.Fill(this, ref screen);
		Panel.SetActive(false);
	}

	private void OnScreenShow()
	{
		// Polling starts on show and is stopped on hide; the panel stays hidden until a check
		// finds no email.
		StartCoroutine(CoCheck());
		Panel.SetActive(false);
	}

	private void OnScreenHide()
	{
		Panel.SetActive(false);
		StopAllCoroutines();
	}

	public void SendVerification()
	{
		string mail;
		UnityUIHelper.RemoveUnwantedCrapFromInput(InputMail0);
		UnityUIHelper.RemoveUnwantedCrapFromInput(InputMail1);

		if (UKUnitySingletonManuallyCreated<NewSession>.Instance == null)
		{
			return;
		}

		string sessionId = UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId;
		if (string.IsNullOrEmpty(sessionId))
		{
			return;
		}

		if (!string.IsNullOrEmpty(InputMail0.text) && InputMail0.text == InputMail1.text)
		{
			// mail ok, set email and enable newsletter
			mail = InputMail0.text;
			// The all-newsletter toggle takes precedence: 2 for all, 1 for alpha only, 0 for
			// neither.
			int newsletterValue = ToggleNewsletterAll.isOn ? 2 : ToggleNewsletterAlpha.isOn ? 1 : 0;

			UKUnitySingletonManuallyCreated<EmailRestApi>.Instance.SetNewsletter(sessionId, newsletterValue)
			.Done(() => {
				// The email is set only after the newsletter call succeeds, so a newsletter
				// failure shows its own popup and leaves the email unset.
				UKUnitySingletonManuallyCreated<EmailRestApi>.Instance.SetEmail(sessionId, mail)
				.Done(() =>
				{
					UKMessenger.Broadcast("popup.show", Tr._("POPUP.EMAIL_WITH_VERIFICATION_LINK"));
				})
				.Fail(() =>
				{
					UKMessenger.Broadcast("popup.show", Tr._("POPUP.COULD_NOT_SEND_CONFIRMATION"));
				});
			})
			.Fail(() =>
			{
				UKMessenger.Broadcast("popup.show", Tr._("POPUP.ERROR_STORING_NESLETTER"));
			});
		}
		else
		{
			UKMessenger.Broadcast("popup.show", Tr._("POPUP.EMAIL_NOT_VALID"));
		}
	}
	
	private IEnumerator CoCheck()
	{
		if (UKUnitySingletonManuallyCreated<NewSession>.Instance == null)
		{
			yield break;
		}
		string sessionId = UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId;
		if (string.IsNullOrEmpty(sessionId))
		{
			yield break;
		}

		while(true)
		{
			if (this.screen != null && this.screen.IsVisible)
			{
				bool hasMail = false;
				Promise p = UKUnitySingletonManuallyCreated<EmailRestApi>.Instance.HasEmail(sessionId)
										.Done( (Boolean r) => {
											hasMail = r;
											UKUnitySingletonManuallyCreated<NewSession>.Instance.HasMail = hasMail;
										})
										.Fail(() => {
											hasMail = false;
										});

				// Waits for the request to finish so hasMail holds the reply, or false on failure,
				// before branching.
				yield return StartCoroutine(CoroutineTools.CoWaitForPromise(p));

				if (hasMail)
				{
					OutOfGameMenu.Instance.fsm.NotifyTrigger(FSMOutOfGameMenu.Trigger.MAILCHECK_OK);
					UKMessenger.Broadcast("popup.hide");
				}
				else
				{
					Panel.SetActive(true);
				}
			}
			
			yield return new WaitForSeconds(3f);
		}
	}
}
