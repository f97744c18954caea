/*
 * Registration button handler. It cleans all four input fields, validates the username and
 * password with the shared validators, and checks that the password is not blank and matches its
 * repeat. Each failure shows a popup and stops; only when all checks pass is NewSession.Register
 * called with the username, password and key.
 */
using TalGame.Common.Validators;
using UnityEngine;
using UnityEngine.UI;

public class UnityUISessionRegister : MonoBehaviour
{
    public Button Register;

    public InputField Username;

    public InputField Password;

    public InputField PasswordAgain;

    public InputField Key;

    private void Start()
    {
        Register.onClick.AddListener(Click);
    }

    public void Click()
    {
        UnityUIHelper.RemoveUnwantedCrapFromInput(Username);
        UnityUIHelper.RemoveUnwantedCrapFromInput(Password);
        UnityUIHelper.RemoveUnwantedCrapFromInput(PasswordAgain);
        UnityUIHelper.RemoveUnwantedCrapFromInput(Key);

        // The ValidatorException message is appended to the popup text after "Your username is
        // invalid: ".
        try
        {
            DefaultValidators.AccountName.Validate(Username.text);
        }
        catch (ValidatorException ex)
        {
            UKMessenger.Broadcast("popup.show", "Your username is invalid: " + ex.Message);
            return;
        }

        try
        {
            DefaultValidators.Password.Validate(Password.text);
        }
        catch (ValidatorException ex)
        {
            UKMessenger.Broadcast("popup.show", "Your password is invalid: " + ex.Message);
            return;
        }


        DefaultValidators.Password.Validate(Password.text);
        // A password of only spaces fails here, even if the validator accepted it.
        if (string.IsNullOrEmpty(Password.text.Trim()))
        {
            UKMessenger.Broadcast("popup.show", "Signup failed. Your password is empty.");
            return;
        }

        // An exact comparison, so any character difference counts as a mismatch.
        if (Password.text != PasswordAgain.text)
        {
            UKMessenger.Broadcast("popup.show", "Signup failed. Your passwords do not match.");
            return;
        }
        UKUnitySingletonManuallyCreated<NewSession>.Instance.Register(Username.text, Password.text, Key.text);
    }
}
