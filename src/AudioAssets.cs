/*
 * Holds sound clips and pairs game sound types with clips by index in two parallel lists.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioAssets : MonoBehaviour
{
    public enum GameTypesSound
    {
        DAMAGE,
        BOW_SHOOT,
        STAFF_SHOOT,
        POLE_AXE_SHOOT,
        EXPLOSION,
    }

    public AudioClip explosionSound;
    public AudioClip damageSound;
    public List<GameTypesSound> effectTypes;
    public List<AudioClip> effectClips;

    public AudioClip FindClip(GameTypesSound sound)
    {
        // Returns the clip at the index of the first match, or null when the type is absent;
        // effectClips must have an entry at every index used in effectTypes.
        for (int i = 0; i < effectTypes.Count; i++)
        {
            if (effectTypes[i] == sound)
            {
                return effectClips[i];
            }
        }
        return null;
    }
}
