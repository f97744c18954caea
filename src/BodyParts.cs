using UnityEngine;

/// <summary>
/// This simple script allows for access to certain body parts, like "hands" or "head"
/// </summary>
public class BodyParts : MonoBehaviour
{
    /// <summary>
    /// BODY has no field; GetPart returns null for it.
    /// </summary>
    public enum BodyPartType
    {
        BODY,
        HEAD,
        HAND_LEFT,
        HAND_RIGHT,
        FOOT_LEFT,
        FOOT_RIGHT,
        TORSO
    }

    /// <summary>
    /// Head
    /// </summary>
    public Transform Head;
    public Transform HandLeft;
    public Transform HandRight;
    public Transform FootLeft;
    public Transform FootRight;
    public Transform Torso;

    /// <summary>
    /// Get a body part as <see cref="Transform"/>
    /// </summary>
    /// <param name="part"></param>
    /// <returns></returns>
    public Transform GetPart(BodyPartType part)
    {
        switch (part)
        {
            case BodyPartType.HEAD: return Head;
            case BodyPartType.HAND_LEFT: return HandLeft;
            case BodyPartType.HAND_RIGHT: return HandRight;
            case BodyPartType.FOOT_LEFT: return FootLeft;
            case BodyPartType.FOOT_RIGHT: return FootRight;
            case BodyPartType.TORSO: return Torso;
            // Reached for BODY; callers must handle null.
            default: return null;
        }
    }

}
