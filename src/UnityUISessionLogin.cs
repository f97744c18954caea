/*
 * Login button handler: on click, both input fields go through UnityUIHelper, and then the
 * NewSession singleton logs in with their text.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class UnityUISessionLogin : MonoBehaviour
{
    public InputField Username;

    public InputField Password;

    private void Start()
    {
        GetComponent<Button>().onClick.AddListener(Click);
    }

    public void Click()
    {
        UnityUIHelper.RemoveUnwantedCrapFromInput(Username);
        UnityUIHelper.RemoveUnwantedCrapFromInput(Password);
        UKUnitySingletonManuallyCreated<NewSession>.Instance.Login(Username.text, Password.text);
    }
}
