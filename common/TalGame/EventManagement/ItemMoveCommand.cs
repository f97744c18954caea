using ProtoBuf;

namespace TalGame.EventManagement
{
    /// <summary>
    /// Server command to move an item (event ItemMoveCommand): the item SrcItemId in container
    /// SrcContainerId goes to container DstContainerId, onto the item DstItemId there (0 for no
    /// target item, e.g. a free slot).
    /// </summary>
    [ProtoContract]
    public class ItemMoveCommand
    {
        [ProtoMember(1)]
        public int SrcContainerId;

        [ProtoMember(2)]
        public int SrcItemId;

        [ProtoMember(3)]
        public int DstContainerId;

        [ProtoMember(4)]
        public int DstItemId;
    }
}
