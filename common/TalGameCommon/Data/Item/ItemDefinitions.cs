using System.Linq;
using ProtoBuf;

namespace TalGameCommon.Data.Item
{
    /// <summary>
    /// All item definitions of the game, as the server sends them while loading.
    /// </summary>
    [ProtoContract]
    public class ItemDefinitions
    {
        [ProtoMember(1, OverwriteList = true)]
        public ItemDefinition[] Definitions = new ItemDefinition[0];

        /// <summary>
        /// The definition with the given id, or null.
        /// </summary>
        public ItemDefinition FindById(int id)
        {
            return Definitions == null ? null : Definitions.FirstOrDefault(it => it != null && it.Id == id);
        }

        /// <summary>
        /// The definition whose IniFileId is readableId, else the one whose id written as a
        /// number is readableId (the older form); null when neither exists.
        /// </summary>
        public ItemDefinition FindByReadableId(string readableId)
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
