/*
 * Restores an input field's text from PlayerPrefs under PlayerPrefsKey on enable, if the key
 * exists, and saves the current text back on disable.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityUISetTextFromPlayerPrefs : MonoBehaviour
{
    public InputField TextInput;

    public string PlayerPrefsKey;

    private void OnEnable()
    {
        if (PlayerPrefs.HasKey(PlayerPrefsKey))
        {
            TextInput.text = PlayerPrefs.GetString(PlayerPrefsKey);
        }
    }

    private void OnDisable()
    {
        PlayerPrefs.SetString(PlayerPrefsKey, TextInput.text);
    }
}
