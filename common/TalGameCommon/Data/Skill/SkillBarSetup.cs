using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TalGameCommon.Utils;

namespace TalGameCommon.Data.Skill
{
    /// <summary>
    /// A skill bar being put together: the weapon and armor class it is for, and per slot the
    /// skill definition id (0 for an empty slot) and the skill points to use it with. The client
    /// edits it locally and sends it to the server to apply.
    /// </summary>
    [ProtoContract]
    public class SkillBarSetup
    {
        [ProtoMember(1)]
        public WeaponType Weapon;

        [ProtoMember(2)]
        public ArmorType Armor;

        /// <summary>
        /// Skill definition id per slot, 0 for an empty slot.
        /// </summary>
        [ProtoMember(3, OverwriteList = true)]
        public List<int> SkillDefinitionIdSlots = new List<int>();

        /// <summary>
        /// Skill points per slot, in step with SkillDefinitionIdSlots.
        /// </summary>
        [ProtoMember(4, OverwriteList = true)]
        public List<int> SkillPointsSlots = new List<int>();

        public int SlotCount
        {
            get { return SkillDefinitionIdSlots.Count; }
        }

        /// <summary>
        /// Empties the bar and gives it slotCount empty slots.
        /// </summary>
        public void Clear(int slotCount)
        {
            SkillDefinitionIdSlots = Enumerable.Repeat(0, Math.Max(0, slotCount)).ToList();
            SkillPointsSlots = Enumerable.Repeat(0, Math.Max(0, slotCount)).ToList();
        }

        /// <summary>
        /// Puts the skill with the points into the slot; the bar grows when the slot lies beyond
        /// its end. A negative slot is ignored.
        /// </summary>
        public void SetSlot(int slot, int skillDefinitionId, int skillPoints)
        {
            if (slot < 0)
            {
                return;
            }
            EnsureSlots(slot + 1);
            SkillDefinitionIdSlots[slot] = skillDefinitionId;
            SkillPointsSlots[slot] = skillDefinitionId > 0 ? skillPoints : 0;
        }

        public void ClearSlot(int slot)
        {
            if (slot >= 0 && slot < SlotCount)
            {
                SetSlot(slot, 0, 0);
            }
        }

        /// <summary>
        /// Changes the points of an occupied slot.
        /// </summary>
        public void SetSkillPointsInSlot(int slot, int skillPoints)
        {
            if (slot >= 0 && slot < SlotCount && SkillDefinitionIdSlots[slot] > 0)
            {
                EnsureSlots(SlotCount);
                SkillPointsSlots[slot] = skillPoints;
            }
        }

        /// <summary>
        /// (skill definition id, skill points) of the slot; (0, 0) for an empty slot or one
        /// outside the bar.
        /// </summary>
        public UKTuple<int, int> GetSlotSkillIdSkillPoints(int slot)
        {
            if (slot < 0 || slot >= SlotCount)
            {
                return new UKTuple<int, int>(0, 0);
            }
            EnsureSlots(SlotCount);
            return new UKTuple<int, int>(SkillDefinitionIdSlots[slot], SkillPointsSlots[slot]);
        }

        public bool HasSkillId(int skillDefinitionId)
        {
            return skillDefinitionId > 0 && SkillDefinitionIdSlots.Contains(skillDefinitionId);
        }

        /// <summary>
        /// The first slot holding the skill, or null.
        /// </summary>
        public int? FindSlotOfSkillDefinitionId(int skillDefinitionId)
        {
            int index = skillDefinitionId > 0 ? SkillDefinitionIdSlots.IndexOf(skillDefinitionId) : -1;
            return index >= 0 ? index : (int?)null;
        }

        /// <summary>
        /// Empties every slot holding the skill.
        /// </summary>
        public void RemoveSkillDefId(int skillDefinitionId)
        {
            for (int i = 0; i < SlotCount; i++)
            {
                if (SkillDefinitionIdSlots[i] == skillDefinitionId)
                {
                    ClearSlot(i);
                }
            }
        }

        /// <summary>
        /// Empties the slots whose skill the belt does not know.
        /// </summary>
        public void RemoveUnknownSkills(SkillBelt belt)
        {
            for (int i = 0; i < SlotCount; i++)
            {
                int id = SkillDefinitionIdSlots[i];
                if (id > 0 && (belt == null || !belt.GetKnownSkillLevel(id).HasValue))
                {
                    ClearSlot(i);
                }
            }
        }

        /// <summary>
        /// Brings the slots in line with the belt: skills it does not know are removed and no
        /// slot uses more points than the skill's known level.
        /// </summary>
        public void RefreshSlots(SkillBelt belt)
        {
            RemoveUnknownSkills(belt);
            EnsureSlots(SlotCount);
            for (int i = 0; i < SlotCount; i++)
            {
                int id = SkillDefinitionIdSlots[i];
                if (id > 0)
                {
                    SkillPointsSlots[i] = Math.Min(SkillPointsSlots[i], belt.GetKnownSkillLevel(id).Value);
                }
            }
        }

        /// <summary>
        /// Sets the classes and empties the slots holding weapon or armor skills of other
        /// classes. Global skills stay.
        /// </summary>
        public void SetWeaponArmor(WeaponType weapon, ArmorType armor, SkillDefinitions definitions)
        {
            Weapon = weapon;
            Armor = armor;
            for (int i = 0; i < SlotCount; i++)
            {
                SkillDefinition definition = FindDefinition(definitions, SkillDefinitionIdSlots[i]);
                if (definition != null && !FitsClasses(definition))
                {
                    ClearSlot(i);
                }
            }
        }

        /// <summary>
        /// Number of slots holding weapon skills of the weapon class.
        /// </summary>
        public int CountOf(WeaponType weapon, SkillDefinitions definitions)
        {
            return SkillDefinitionIdSlots
                .Select(id => FindDefinition(definitions, id))
                .Count(it => SkillHelpers.IsMatchingFamily(SkillFamily.WEAPON, weapon, Armor, it));
        }

        /// <summary>
        /// Number of slots holding armor skills of the armor class.
        /// </summary>
        public int CountOf(ArmorType armor, SkillDefinitions definitions)
        {
            return SkillDefinitionIdSlots
                .Select(id => FindDefinition(definitions, id))
                .Count(it => SkillHelpers.IsMatchingFamily(SkillFamily.ARMOR, Weapon, armor, it));
        }

        /// <summary>
        /// Skill points used over all slots.
        /// </summary>
        public int TotalSkillPoints()
        {
            EnsureSlots(SlotCount);
            int total = 0;
            for (int i = 0; i < SlotCount; i++)
            {
                if (SkillDefinitionIdSlots[i] > 0)
                {
                    total += SkillPointsSlots[i];
                }
            }
            return total;
        }

        /// <summary>
        /// Whether the server would accept the bar. On false, error names the first problem
        /// found (a translated text): a skill the belt does not know or of another class, a
        /// skill in a locked slot, too many weapon or armor skills, more points on a skill than
        /// its known level, the belt's or the trainer's limit (trainerLevel), or more points in
        /// total than the belt allows.
        /// </summary>
        public bool IsValid(ref string error, int trainerLevel, SkillBelt belt, SkillDefinitions definitions)
        {
            if (belt == null)
            {
                error = Tr._("INGAME_UI.SKILLBAR_NO_ABILITIES");
                return false;
            }
            EnsureSlots(SlotCount);
            for (int i = 0; i < SlotCount; i++)
            {
                int id = SkillDefinitionIdSlots[i];
                if (id <= 0)
                {
                    continue;
                }
                int? knownLevel = belt.GetKnownSkillLevel(id);
                if (!knownLevel.HasValue)
                {
                    error = Tr._("INGAME_UI.SKILLBAR_ABILITY_NOT_KNOWN");
                    return false;
                }
                SkillDefinition definition = FindDefinition(definitions, id);
                if (definition != null && !FitsClasses(definition))
                {
                    error = Tr._("INGAME_UI.SKILLBAR_ABILITY_OF_OTHER_CLASS");
                    return false;
                }
                if (i >= belt.MaxActiveSkillSlots)
                {
                    error = Tr._("INGAME_UI.SKILLBAR_SLOT_LOCKED");
                    return false;
                }
                int points = SkillPointsSlots[i];
                if (points > knownLevel.Value || points > belt.MaxPerSkillLevels || points > trainerLevel)
                {
                    error = Tr._("INGAME_UI.SKILLBAR_ABILITY_LEVEL_TOO_HIGH");
                    return false;
                }
            }
            if (CountOf(Weapon, definitions) > belt.MaxActiveWeaponSkillSlots)
            {
                error = Tr._("INGAME_UI.SKILLBAR_TOO_MANY_WEAPON_ABILITIES");
                return false;
            }
            if (CountOf(Armor, definitions) > belt.MaxActiveArmorSkillSlots)
            {
                error = Tr._("INGAME_UI.SKILLBAR_TOO_MANY_ARMOR_ABILITIES");
                return false;
            }
            if (TotalSkillPoints() > belt.MaxTotalSkillLevels)
            {
                error = Tr._("INGAME_UI.SKILLBAR_TOO_MANY_ABILITY_RANKS");
                return false;
            }
            error = null;
            return true;
        }

        /// <summary>
        /// Items (readable id to number) needed to apply the bar to a character wearing
        /// bodyArmor and bodyWeapon: the costs of taking up the bar's weapon class and armor
        /// class when they differ from what the character wears.
        /// </summary>
        public Dictionary<string, int> CalculateCosts(ArmorType bodyArmor, WeaponType bodyWeapon, SkillBelt belt, SkillDefinitions definitions, WeaponArmorThings weaponArmorThings)
        {
            var costs = new Dictionary<string, int>();
            if (weaponArmorThings == null)
            {
                return costs;
            }
            if (Weapon != bodyWeapon)
            {
                AddCosts(costs, weaponArmorThings.FindCosts(Weapon));
            }
            if (Armor != bodyArmor)
            {
                AddCosts(costs, weaponArmorThings.FindCosts(Armor));
            }
            return costs;
        }

        private static void AddCosts(Dictionary<string, int> sum, Dictionary<string, int> costs)
        {
            if (costs == null)
            {
                return;
            }
            foreach (var cost in costs)
            {
                int before;
                sum.TryGetValue(cost.Key, out before);
                sum[cost.Key] = before + cost.Value;
            }
        }

        private bool FitsClasses(SkillDefinition definition)
        {
            return SkillHelpers.IsMatchingFamily(definition.Family, Weapon, Armor, definition);
        }

        private static SkillDefinition FindDefinition(SkillDefinitions definitions, int id)
        {
            return id > 0 && definitions != null ? definitions.FindById(id) : null;
        }

        /// <summary>
        /// Keeps the points list as long as the id list (a received bar may lack it).
        /// </summary>
        private void EnsureSlots(int count)
        {
            if (SkillDefinitionIdSlots == null)
            {
                SkillDefinitionIdSlots = new List<int>();
            }
            if (SkillPointsSlots == null)
            {
                SkillPointsSlots = new List<int>();
            }
            while (SkillDefinitionIdSlots.Count < count)
            {
                SkillDefinitionIdSlots.Add(0);
            }
            while (SkillPointsSlots.Count < SkillDefinitionIdSlots.Count)
            {
                SkillPointsSlots.Add(0);
            }
        }
    }
}
