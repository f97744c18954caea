/*
 * Plays the named sound forever, waiting a random number of seconds between `MinWait` and
 * `MaxWait` before each play.
 */
using DarkTonic.MasterAudio;
using System.Collections;
using UnityEngine;

public class AudioRandomSound : MonoBehaviour
{
    public float MinWait;
    public float MaxWait;
    public string Sound;

    IEnumerator Start()
    {
        while ( true )
        {
            yield return new WaitForSeconds( Random.Range( MinWait, MaxWait ) );
            MasterAudio.PlaySound( Sound);
        }
    }
}
