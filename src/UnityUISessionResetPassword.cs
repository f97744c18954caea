/*
 * Password reset button. An empty username shows a popup and sends nothing; otherwise NewSession's
 * reset promise is started. Its outcome is reported by a popup, with one text for success and
 * another for failure. The click returns at once, and the popup appears when the promise settles.
 */
using Promises;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class UnityUISessionResetPassword : MonoBehaviour
{
    public InputField Username;

    private void Start()
    {
        GetComponent<Button>().onClick.AddListener(Click);
    }

    public void Click()
    {
        if (string.IsNullOrEmpty(Username.text))
        {
            UKMessenger.Broadcast("popup.show", "You need to enter your username and try again. If you don't know it please contact us using the F3 bug report tool and we will help you soon.");
            return;
        }

        UKUnitySingletonManuallyCreated<NewSession>.Instance.PromResetPassword(Username.text).Done(delegate
        {
            UKMessenger.Broadcast("popup.show", "Password reset request sent. Please check your emails (including the spam folder) to complete the process.");
        }).Fail(delegate
        {
            UKMessenger.Broadcast("popup.show", "Sorry, there was a problem with your password reset. Please contact us using the F3 bug report tool and we will help you soon.");
        });
    }
}
