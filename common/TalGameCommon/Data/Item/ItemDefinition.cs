using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace TalGameCommon.Data.Item
{
    /// <summary>
    /// What a kind of item is: names, look, type, weight, what it provides, what it costs to
    /// make, and the commands its context menu offers.
    /// </summary>
    [ProtoContract]
    public class ItemDefinition
    {
        /// <summary>
        /// How a context command asks the player before it is sent.
        /// </summary>
        public enum ContextCommandPopupType
        {
            /// <summary>Sent at once.</summary>
            None = 0,
            /// <summary>Sent after the player confirms.</summary>
            YesNo,
            /// <summary>Sent with a player name the player enters.</summary>
            InputUserName,
            /// <summary>Sent with a text the player enters.</summary>
            InputWithApplyTarget,
            /// <summary>Sent with a text the player enters (a message to send over the item).</summary>
            Wireless,
        }

        /// <summary>
        /// The popup shown before one context command is sent.
        /// </summary>
        [ProtoContract]
        public class ContextCommandPopup
        {
            /// <summary>
            /// The context command it belongs to.
            /// </summary>
            [ProtoMember(1)]
            public string Command;

            [ProtoMember(2)]
            public ContextCommandPopupType Type;

            [ProtoMember(3)]
            public string Title;

            [ProtoMember(4)]
            public string Description;
        }

        [ProtoMember(1)]
        public int Id;

        /// <summary>
        /// The readable id from the balancing files, e.g. "wood".
        /// </summary>
        [ProtoMember(2)]
        public string IniFileId;

        [ProtoMember(3)]
        public string Name;

        [ProtoMember(4)]
        public string Description;

        /// <summary>
        /// Sprite name of its icon.
        /// </summary>
        [ProtoMember(5)]
        public string Asset;

        /// <summary>
        /// Kind of item, e.g. "blueprint", "pattern", "feature", "siege".
        /// </summary>
        [ProtoMember(6)]
        public string Type;

        [ProtoMember(7)]
        public int Tier;

        /// <summary>
        /// Weight of one item.
        /// </summary>
        [ProtoMember(8)]
        public float Weight;

        [ProtoMember(9)]
        public bool IsStackable;

        /// <summary>
        /// What the item provides: a readable id of an item or skill, or a feature name such as
        /// "access-allow-clan".
        /// </summary>
        [ProtoMember(10)]
        public string Provides;

        /// <summary>
        /// Items (by readable id) and their numbers needed to make it.
        /// </summary>
        [ProtoMember(11)]
        public Dictionary<string, int> Costs;

        /// <summary>
        /// The recipe a blueprint crafts with, 0 for none.
        /// </summary>
        [ProtoMember(12)]
        public int LinkedRecipeId;

        /// <summary>
        /// The context commands the item offers.
        /// </summary>
        [ProtoMember(13)]
        public List<string> ContextMenuCommands;

        /// <summary>
        /// Popups for those of the commands that ask before sending.
        /// </summary>
        [ProtoMember(14)]
        public List<ContextCommandPopup> ContextCommandPopups;

        /// <summary>
        /// Hints for the crafting menu: the group it is listed in and its tier suffix.
        /// </summary>
        [ProtoMember(15)]
        public string UiHint0;

        [ProtoMember(16)]
        public string UiHint1;

        /// <summary>
        /// Readable id of an item whose tooltip is shown instead.
        /// </summary>
        [ProtoMember(17)]
        public string UseTooltipFromItem;

        /// <summary>
        /// Readable id of a skill whose description is shown in the tooltip.
        /// </summary>
        [ProtoMember(18)]
        public string UseTooltipDescriptionFromSkill;

        [ProtoMember(19)]
        public bool IsEquipmentWeapon;

        /// <summary>
        /// The weapon class of the item, when IsEquipmentWeapon.
        /// </summary>
        [ProtoMember(20)]
        public WeaponType EquipmentWeapon;

        [ProtoMember(21)]
        public bool IsEquipmentArmor;

        /// <summary>
        /// The armor class of the item, when IsEquipmentArmor.
        /// </summary>
        [ProtoMember(22)]
        public ArmorType EquipmentArmor;

        /// <summary>
        /// The readable id; the same as IniFileId.
        /// </summary>
        public string ReadableId
        {
            get { return IniFileId; }
        }

        /// <summary>
        /// The popup to show before the command is sent, or null to send it at once.
        /// </summary>
        public ContextCommandPopup GetContextCommandPopup(string command)
        {
            return ContextCommandPopups != null ? ContextCommandPopups.FirstOrDefault(it => it != null && it.Command == command) : null;
        }
    }
}
