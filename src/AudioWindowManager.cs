/*
 * Opens and closes one audio settings window when a "cmd.audio" message arrives, and defines the
 * AudioConfig volume record that protobuf can serialize. The audioWindow field is the only state
 * here: OpenAudio builds the window from the "AudioSettings" template, stores it and subscribes
 * Window_EvClose. CloseAudio and that close handler are what clear the field again, so IsAudioOpen
 * follows whichever window is currently tracked.
 */
using ProtoBuf;
using TalGameCommon.Utils;
using UnityEngine;
using UnityEngine.UI;

public class AudioWindowManager : UKUnitySingletonManuallyCreated<AudioWindowManager>
{
    private UnityUIWindow audioWindow;

    public string LangAudioSettings;
    public string LangHelp;


    public bool IsAudioOpen
    {
        // Both checks use Unity's overloaded null test, so a window that has been destroyed reads
        // as closed even before the field is cleared.
        get { return this.audioWindow != null && this.audioWindow.gameObject != null; }
    }

    private void Start()
    {
        // The listener is registered against this game object, and each "cmd.audio" broadcast
        // flips the window between open and closed.
        UKMessenger.AddListener("cmd.audio", gameObject, 
            () =>
            {
                this.ToggleAudio();
            }
            );
    }

    public void ToggleAudio()
    {
        if (this.IsAudioOpen)
        {
            this.CloseAudio();
            return;
        }

        this.OpenAudio();
    }

    private void Window_EvClose(UnityUIWindow window)
    {
        // The field is cleared only when the closing window carries a UnityUIAudio component;
        // close events from any other window leave it alone.
        if (window.GetComponent<UnityUIAudio>() == null)
        {
            return;
        }

        this.audioWindow = null;
    }

    public void CloseAudio()
    {
        // If no window is open, the exception is swallowed here, and the finally block still
        // clears the field, so calling this with nothing open has no further effect.
        try
        {
            // Unsubscribing before Close stops Window_EvClose from running for a window that this
            // method is already discarding.
            this.audioWindow.EvClose -= this.Window_EvClose;
            this.audioWindow.Close();
        }
        catch
        {
        }
        finally
        {
            this.audioWindow = null;
        }
    }

    public void OpenAudio()
    {
        // Any previous window is closed first, so at most one audio window is tracked at a time.
        this.CloseAudio();

        var prefab = UKUnitySingletonManuallyCreated<UnityUITemplates>.Instance.GetByName("AudioSettings");
        var go = Instantiate(prefab);
        var uuiProps = go.GetComponent<UnityUIProperties>();

        var win = UKUnitySingletonManuallyCreated<UnityUIWindowManager>.Instance.CreateWindow(
            uuiProps,
            Tr._(LangAudioSettings),
            null,
            Tr._(LangHelp),
            "WindowDefault",
            go,
            "audio",
            0,
            16,
            16
            );

        this.audioWindow = win;
        // Subscribing after the window is stored means that a close started from the window itself
        // clears audioWindow through Window_EvClose.
        win.EvClose += this.Window_EvClose;

        win.SetTitle(Tr._(LangAudioSettings));
    }

    /// <summary>
    /// Each channel has a level and an isOff flag with protobuf field numbers 1 to 12; setting the
    /// flag leaves the stored level untouched.
    /// </summary>
    [ProtoContract]
    public struct AudioConfig
    {
        [ProtoMember(1)]
        public float master;

        [ProtoMember(2)]
        public float music;

        [ProtoMember(3)]
        public float sound;

        [ProtoMember(4)]
        public float voice;

        [ProtoMember(5)]
        public float combat;

        [ProtoMember(6)]
        public float ambience;

        [ProtoMember(7)]
        public bool isOff_master;

        [ProtoMember(8)]
        public bool isOff_music;

        [ProtoMember(9)]
        public bool isOff_sound;

        [ProtoMember(10)]
        public bool isOff_voice;

        [ProtoMember(11)]
        public bool isOff_combat;

        [ProtoMember(12)]
        public bool isOff_ambience;

        //no saving here. Storage may do some weird stuff with complex structs.
        public float effective_master
        {
            // While the channel is muted this returns 0 but keeps master, so unmuting brings back
            // the old level. For example, master 0.8 gives 0 when isOff_master is true and 0.8
            // when it is false. The other effective_ properties follow the same rule.
            get { return this.isOff_master ? 0f : this.master; }
        }

        public float effective_music
        {
            get { return this.isOff_music ? 0f : this.music; }
        }

        public float effective_sound
        {
            get { return this.isOff_sound ? 0f : this.sound; }
        }

        public float effective_voice
        {
            get { return this.isOff_voice ? 0f : this.voice; }
        }

        public float effective_combat
        {
            get { return this.isOff_combat ? 0f : this.combat; }
        }
        public float effective_ambience
        {
            get { return this.isOff_ambience ? 0f : this.ambience; }
        }
    }

}
