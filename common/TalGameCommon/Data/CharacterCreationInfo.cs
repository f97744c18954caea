using ProtoBuf;

namespace TalGameCommon.Data
{
    /// <summary>
    /// What the player chose for a new character; sent with the create character operation.
    /// </summary>
    [ProtoContract]
    public class CharacterCreationInfo
    {
    }
}
