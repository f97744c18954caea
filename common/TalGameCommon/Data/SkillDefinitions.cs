using System;
using System.Linq;
using ProtoBuf;

namespace TalGameCommon.Data
{
    /// <summary>
    /// All skill definitions of the game, as the server sends them while loading.
    /// </summary>
    [ProtoContract]
    public class SkillDefinitions
    {
        [ProtoMember(1, OverwriteList = true)]
        public SkillDefinition[] Definitions = new SkillDefinition[0];

        /// <summary>
        /// The definition with the given id, or null.
        /// </summary>
        public SkillDefinition FindById(int id)
        {
            return Definitions == null ? null : Definitions.FirstOrDefault(it => it != null && it.Id == id);
        }

        /// <summary>
        /// The definition whose IniFileId is readableId, else the one whose id written as a
        /// number is readableId; null when neither exists.
        /// </summary>
        public SkillDefinition FindByReadableId(string readableId)
        {
            if (Definitions == null || readableId == null)
            {
                return null;
            }
            return Definitions.FirstOrDefault(it => it != null && it.IniFileId == readableId)
                ?? Definitions.FirstOrDefault(it => it != null && it.Id.ToString() == readableId);
        }
    }
}
