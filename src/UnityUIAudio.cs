/*
 * Connects six volume channels (master, music, ambience, sound, combat, voice) from the
 * AudioManager config to a panel of sliders, toggles and percentage labels. Start loads the saved
 * config and pushes it to the controls before subscribing any handler, so those first assignments
 * never trigger a save. After that, any slider or toggle change reads all six controls, applies
 * and saves the whole config, and redraws the panel. Open, Close and Toggle show or hide the
 * parent object of this component.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityUIAudio : UKUnitySingletonManuallyCreated<UnityUIAudio> 
{
    [Header("Master Volume")]
    public Slider MasterVolumeSlider;
    public Toggle MasterVolumeToggle;
    public TMPro.TextMeshProUGUI MasterVolumeSliderText;
    public TMPro.TextMeshProUGUI MasterVolumeToggleText;

    [Header("Music Volume")]
    public Slider MusicVolumeSlider;
    public Toggle MusicVolumeToggle;
    public TMPro.TextMeshProUGUI MusicVolumeSliderText;
    public TMPro.TextMeshProUGUI MusicVolumeToggleText;

    [Header("Ambience Volume")]
    public Slider AmbienceVolumeSlider;
    public Toggle AmbienceVolumeToggle;
    public TMPro.TextMeshProUGUI AmbienceVolumeSliderText;
    public TMPro.TextMeshProUGUI AmbienceVolumeToggleText;

    [Header("Sound Volume")]
    public Slider SoundVolumeSlider;
    public Toggle SoundVolumeToggle;
    public TMPro.TextMeshProUGUI SoundVolumeSliderText;
    public TMPro.TextMeshProUGUI SoundVolumeToggleText;

    [Header("Combat Volume")]
    public Slider CombatVolumeSlider;
    public Toggle CombatVolumeToggle;
    public TMPro.TextMeshProUGUI CombatVolumeSliderText;
    public TMPro.TextMeshProUGUI CombatVolumeToggleText;

    [Header("Voice Volume")]
    public Slider VoiceVolumeSlider;
    public Toggle VoiceVolumeToggle;
    public TMPro.TextMeshProUGUI VoiceVolumeSliderText;
    public TMPro.TextMeshProUGUI VoiceVolumeToggleText;

    public AudioWindowManager.AudioConfig Config;

    private void Start()
    {
        Config = AudioManager.Instance.LoadCustom();

        SetConfigToUi(Config);

        MasterVolumeSlider.onValueChanged.AddListener(ApplyAndSaveSlider);
        AmbienceVolumeSlider.onValueChanged.AddListener(ApplyAndSaveSlider);
        MusicVolumeSlider.onValueChanged.AddListener(ApplyAndSaveSlider);
        CombatVolumeSlider.onValueChanged.AddListener(ApplyAndSaveSlider);
        SoundVolumeSlider.onValueChanged.AddListener(ApplyAndSaveSlider);
        VoiceVolumeSlider.onValueChanged.AddListener(ApplyAndSaveSlider);

        MasterVolumeToggle.onValueChanged.AddListener(ApplyAndSaveToggle);
        AmbienceVolumeToggle.onValueChanged.AddListener(ApplyAndSaveToggle);
        MusicVolumeToggle.onValueChanged.AddListener(ApplyAndSaveToggle);
        CombatVolumeToggle.onValueChanged.AddListener(ApplyAndSaveToggle);
        SoundVolumeToggle.onValueChanged.AddListener(ApplyAndSaveToggle);
        VoiceVolumeToggle.onValueChanged.AddListener(ApplyAndSaveToggle);
    }

    /// <summary>
    /// Config volumes run from 0 to 1 and sliders from 0 to 100, so 0.75 becomes 75 with the label
    /// "75%". A toggle that is on means the channel is not muted (isOff false).
    /// </summary>
    private void SetConfigToUi(AudioWindowManager.AudioConfig config)
    {
        MasterVolumeSlider.value = config.master * 100f;
        AmbienceVolumeSlider.value = config.ambience * 100f;
        MusicVolumeSlider.value = config.music * 100f;
        CombatVolumeSlider.value = config.combat * 100f;
        SoundVolumeSlider.value = config.sound * 100f;
        VoiceVolumeSlider.value = config.voice * 100f;

        UnityUIHelper.SetTextFormat(MasterVolumeSliderText, "{0}%", MasterVolumeSlider.value);
        UnityUIHelper.SetTextFormat(AmbienceVolumeSliderText, "{0}%", AmbienceVolumeSlider.value);
        UnityUIHelper.SetTextFormat(MusicVolumeSliderText, "{0}%", MusicVolumeSlider.value);
        UnityUIHelper.SetTextFormat(CombatVolumeSliderText, "{0}%", CombatVolumeSlider.value);
        UnityUIHelper.SetTextFormat(SoundVolumeSliderText, "{0}%", SoundVolumeSlider.value);
        UnityUIHelper.SetTextFormat(VoiceVolumeSliderText, "{0}%", VoiceVolumeSlider.value);

        MasterVolumeToggle.isOn = !config.isOff_master;
        AmbienceVolumeToggle.isOn = !config.isOff_ambience;
        CombatVolumeToggle.isOn = !config.isOff_combat;
        MusicVolumeToggle.isOn = !config.isOff_music;
        SoundVolumeToggle.isOn = !config.isOff_sound;
        VoiceVolumeToggle.isOn = !config.isOff_voice;
    }

    /// <summary>
    /// The value passed in is ignored; all six toggles are read, so it does not matter which one
    /// fired.
    /// </summary>
    private void ApplyAndSaveToggle(bool arg0)
    {
        Config.isOff_ambience = !AmbienceVolumeToggle.isOn;
        Config.isOff_combat = !CombatVolumeToggle.isOn;
        Config.isOff_master = !MasterVolumeToggle.isOn;
        Config.isOff_music = !MusicVolumeToggle.isOn;
        Config.isOff_sound = !SoundVolumeToggle.isOn;
        Config.isOff_voice = !VoiceVolumeToggle.isOn;

        AudioManager.Instance.ApplyVolumeConfig(Config);
        AudioManager.Instance.SaveCustom(Config);

        // The percentage labels are only written in SetConfigToUi, which is why it is called again
        // after each change.
        SetConfigToUi(Config);
    }

    /// <summary>
    /// Slider values map back by 0.01, so 40 is stored as 0.4.
    /// </summary>
    private void ApplyAndSaveSlider(float arg0)
    {
        Config.master = MasterVolumeSlider.value * 0.01f;
        Config.ambience = AmbienceVolumeSlider.value * 0.01f;
        Config.music = MusicVolumeSlider.value * 0.01f;
        Config.combat = CombatVolumeSlider.value * 0.01f;
        Config.sound = SoundVolumeSlider.value * 0.01f;
        Config.voice = VoiceVolumeSlider.value * 0.01f;

        AudioManager.Instance.ApplyVolumeConfig(Config);
        AudioManager.Instance.SaveCustom(Config);

        SetConfigToUi(Config);
    }

    public void Toggle()
    {
        // The parent object is the panel being shown or hidden. IsOpen reads the same parent's
        // activeSelf, so Open and Close only flip it when needed.
        var target = transform.parent.gameObject;
        target.SetActive(!target.activeSelf);
    }

    public void Open()
    {
        if (!IsOpen())
        {
            Toggle();
        }
    }

    public void Close()
    {
        if (IsOpen())
        {
            Toggle();
        }
    }

    public bool IsOpen()
    {
        return transform.parent.gameObject.activeSelf;
    }
}
