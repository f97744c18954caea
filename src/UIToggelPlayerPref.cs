/*
 * Binds a Toggle to a boolean preference stored under Key. Start loads the stored value, or
 * DefaultValue when none is stored, and every later change of the toggle is saved back.
 */
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(Toggle))]
public class UIToggelPlayerPref : MonoBehaviour
{
    public string Key;
    public bool DefaultValue;

    private Toggle toggle;
    
    private void Awake()
    {
        toggle = GetComponent<Toggle>();
        toggle.onValueChanged.AddListener(this.OnValueChanged);
    }

    private void OnDestroy()
    {
        toggle.onValueChanged.RemoveListener(this.OnValueChanged);
    }

    private void Start()
    {
        // Assigning isOn fires onValueChanged (registered in Awake) when the value differs, which
        // writes the just-loaded value back under Key.
        this.SetFromPlayerPrefs();
    }
    
    private void SetFromPlayerPrefs()
    {
        this.toggle.isOn = UKPlayerPrefs.GetBool(Key, DefaultValue);
    }
    
    private void OnValueChanged(bool val)
    {
        SaveToPlayerPrefs();
    }

    private void SaveToPlayerPrefs()
    {
        UKPlayerPrefs.SetBool(Key, toggle.isOn);
    }
}
