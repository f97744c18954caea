/*
 * Plays an idle sound for a body at random intervals while it is not casting, reading the sound
 * settings from a child BodyStateAudioData. That lookup is refreshed on Start, OnEnable,
 * MeshBakerFinished and SetInitialState, so it follows a replaced child.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(BodyState))]
[RequireComponent(typeof(BodyCasting))]
public class BodyStateToAudio : MonoBehaviour
{
    private BodyState bodyState;
    private BodyCasting bodyCasting;
    private BodyStateAudioData bodyStateAudioData;

    void Awake()
    {
        bodyState = GetComponent<BodyState>();
        bodyCasting = GetComponent<BodyCasting>();
    }
    
    void Start()
    {
        Rebind();
    }
    
    void OnEnable()
    {
        Rebind();

        StartCoroutine(CoIdle());
    }

    void Rebind()
    {
        bodyStateAudioData = GetComponentInChildren<BodyStateAudioData>();
    }
    
    /// <summary>
    /// Loops as long as the coroutine runs. The wait stays at 5–10 s until audio data supplies its
    /// own range, and it keeps the last supplied range if the data later goes away.
    /// </summary>
    IEnumerator CoIdle()
    {
        Vector2 idleRandomWait = new Vector2(5, 10);

        while (true)
        {
            if (bodyStateAudioData != null && !string.IsNullOrEmpty(bodyStateAudioData.SfxIdle) && !bodyCasting.IsCastAnimationRunning)
            {
                UKMessenger.Broadcast("audio.play_sound_at", bodyStateAudioData.SfxIdle, InGameUnits.UnityToInGame(transform.position), gameObject.GetInstanceID());

                idleRandomWait = bodyStateAudioData.IdleRandomWait;
            }

            yield return new WaitForSeconds(Random.Range(idleRandomWait.x, idleRandomWait.y));
        }
    }

    public void MeshBakerFinished()
    {
        Rebind();
    }

    public void SetInitialState()
    {
        Rebind();
    }
    
}
