/*
 * Inspector data: an idle sound name and a wait range, default 5 to 10.
 */
using UnityEngine;

public class BodyStateAudioData : MonoBehaviour
{
    public string SfxIdle;
    public Vector2 IdleRandomWait = new Vector2(5, 10);
}
