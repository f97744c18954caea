/*
 * Writes each language name sent on "translation.language" into the Text component on this object.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityUIActiveLanguage : MonoBehaviour 
{
    private void Start()
    {
        UKMessenger.AddListener<string>("translation.language", gameObject, (lang) => {
            GetComponent<Text>().text = lang;
        });
    }
}
