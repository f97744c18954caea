/*
 * Plays sound effects and menu music through MasterAudio in response to messenger events.
 * Fire-and-forget events play a sound by name, optionally at a 2D in-game position converted to
 * Unity space or at a Unity position. Sounds started together with a context id are kept in a
 * list, so a matching stop event can fade them out. A cleanup that repeats every second drops
 * entries older than CleanTimeout. Entering the InGame state turns menu music off and leaving it
 * turns it back on; the music is also started one second after Awake.
 */
using UnityEngine;
using TalGameCommon.Data.Core;
using System.Collections.Generic;


public class AudioController : UKUnitySingletonManuallyCreated<AudioController>
{
    /// <summary>
    /// Fade-out length in seconds used when a tracked sound is stopped.
    /// </summary>
    const float CANCEL_FADE_TIME = 0.2f;
    public float CleanTimeout = 10f;
    public float RemoveDistanceThreshold = 5f;

    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(AudioController));
    private List<RunningSound> sounds = new List<RunningSound>();

    private void Start()
    {
        InvokeRepeating("CleanupOld", 1, 1);
    }

    private void CleanupOld()
    {
        // Stepping i back after RemoveAt keeps the loop from skipping the element that shifts into
        // slot i.
        for (int i = 0; i < sounds.Count; i++)
        {
            // This only drops the entry from tracking; the sound itself is not stopped here, so a
            // stop event after CleanTimeout finds nothing to fade.
            if (Time.time - sounds[i].StartTime > CleanTimeout)
            {
                sounds.RemoveAt(i);
                i--;
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();

        UKMessenger.AddListener("sfx.click", gameObject, delegate
        {
            DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("click");
        });

        UKMessenger.AddListener<string>("audio.play_sound", gameObject, delegate (string name)
        {
            DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(name);
        });

        UKMessenger.AddListener<string, Vec2>("audio.play_sound_at", gameObject, delegate (string name, Vec2 pos)
        {
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3AndForget(name, InGameUnits.InGameToUnity(pos, 0));
        });

        UKMessenger.AddListener<string, Vector3>("audio.play_sound_at", gameObject, delegate (string name, Vector3 pos)
        {
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3AndForget(name, pos);
        });

        UKMessenger.AddListener<string>("audio.play_music", gameObject, delegate (string name)
        {
        });

        // This three-argument overload keeps a record of the sound, so a later
        // "audio.stop_sound_at" with the same name and context can find it.
        UKMessenger.AddListener<string, Vec2, int>("audio.play_sound_at", gameObject, delegate (string name, Vec2 pos, int context)
        {
            sounds.Add(new RunningSound()
            {
                Context = context,
                Position = pos,
                Name = name,
                StartTime = Time.time,
                Result = DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3(name, InGameUnits.InGameToUnity(pos, 0)),
            });
        });

        UKMessenger.AddListener<string, Vec2, int>("audio.stop_sound_at", gameObject, delegate (string name, Vec2 pos, int context)
        {
            for (int i = 0; i < sounds.Count; i++)
            {
                var sound = sounds[i];
                if (sound.Name == name)
                {
                    if (sound.Context == context)
                    {
                        // A stop also needs its position to be within RemoveDistanceThreshold
                        // in-game units of the start position, so same-named sounds in one context
                        // can be stopped one by one; every entry that matches is faded and
                        // removed.
                        if (Vec2.Dist(sound.Position, pos) < RemoveDistanceThreshold)
                        {
                            sound.FadeOut();
                            sounds.RemoveAt(i);
                            i--;
                        }
                    }
                }
            }
        });


        UKMessenger.AddListener<PrilaRia.GameState>("state.enter", gameObject, delegate (PrilaRia.GameState gameState)
        {
            if (gameState == PrilaRia.GameState.InGame)
            {
                DarkTonic.MasterAudio.MasterAudio.FireCustomEvent("mx_menu_off", transform);
            }
        });

        UKMessenger.AddListener<PrilaRia.GameState>("state.leave", gameObject, delegate (PrilaRia.GameState gameState)
        {
            if (gameState == PrilaRia.GameState.InGame)
            {
                DarkTonic.MasterAudio.MasterAudio.FireCustomEvent("mx_menu_on", transform);
            }
        });


        Invoke("StartMenuMx", 1);
    }
    void StartMenuMx()
    {
        DarkTonic.MasterAudio.MasterAudio.FireCustomEvent("mx_menu_on", transform);

    }

    /// <summary>
    /// RunningSound is a struct, so sounds[i] yields a copy; FadeOut still reaches the playing
    /// sound through the Result reference it holds.
    /// </summary>
    struct RunningSound
    {
        public DarkTonic.MasterAudio.PlaySoundResult Result;
        public string Name;
        public int Context;
        public float StartTime;
        public Vec2 Position;
        public void FadeOut()
        {
            if (Result != null &&
                Result.ActingVariation != null)
            {
                Result.ActingVariation.FadeOutNow(CANCEL_FADE_TIME);
            }
        }
    }
}
