/*
 * Clears the username, password, password repetition and registration key in the session when the
 * account screen is shown; hiding it does nothing.
 */
using UnityEngine;

public class UnityUIAccountScreen : UKUnitySingletonManuallyCreated<UnityUIAccountScreen> 
{
    public void ShowAccountScreen()
    {
        Session.Instance.Username = "";
        Session.Instance.Password = "";
        Session.Instance.PasswordRepetition = "";
        Session.Instance.RegistrationKey = "";
    }

    public void HideAccountScreen()
    {
    }
}
