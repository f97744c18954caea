using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ProtoBuf;

namespace TalGameCommon.Data
{
    /// <summary>
    /// The static description of a skill as the server sends it with the balancing: texts, look,
    /// who can learn it, how it is cast and its values per spent skill point.
    /// </summary>
    [ProtoContract]
    public class SkillDefinition
    {
        /// <summary>
        /// When pressing the skill's key casts it. The names by key action (KeyPress, KeyRelease,
        /// Both), by input handling (Release, Toggle) and by the cast mode button's labels
        /// (INSTANT, RELEASE, CONFIRM) stand for the same three modes; Hold keeps casting while
        /// the key is held.
        /// </summary>
        public enum InputModeDefaultType
        {
            Hold = 0,

            /// <summary>Cast at once when the key goes down.</summary>
            KeyPress = 1,
            INSTANT = KeyPress,

            /// <summary>Aim while the key is held, cast when it goes up.</summary>
            KeyRelease = 2,
            Release = KeyRelease,
            RELEASE = KeyRelease,

            /// <summary>Aim after the first press, cast on the second press.</summary>
            Both = 3,
            Toggle = Both,
            CONFIRM = Both,
        }

        /// <summary>
        /// The shape shown on the ground while aiming the skill.
        /// </summary>
        public enum TargetPreviewType
        {
            NONE = 0,
            CIRCLE,
            CONE,
            LINE,
            TAPE,
            ORTHO,
            LINE_AND_ORTHO,
            SYMETRIC_TRAPEZOID,
        }

        [ProtoMember(1)]
        public int Id;

        /// <summary>
        /// The readable id from the balancing files, e.g. "fireball"; items that teach the skill
        /// provide it by this id.
        /// </summary>
        [ProtoMember(2)]
        public string IniFileId;

        [ProtoMember(3)]
        public string Name;

        /// <summary>
        /// Long description; may hold placeholders, see <see cref="DescriptionWithReplacements"/>.
        /// </summary>
        [ProtoMember(4)]
        public string Description;

        [ProtoMember(5)]
        public string ShortDescription;

        /// <summary>
        /// Sprite name of the skill's icon.
        /// </summary>
        [ProtoMember(6)]
        public string Icon;

        /// <summary>
        /// Animation the caster plays.
        /// </summary>
        [ProtoMember(7)]
        public string Animation;

        /// <summary>
        /// Sound played when the cast starts.
        /// </summary>
        [ProtoMember(8)]
        public string AudioIntroSound;

        /// <summary>
        /// Visual effect spawned at the caster while casting.
        /// </summary>
        [ProtoMember(9)]
        public string CastAsset;

        [ProtoMember(10)]
        public SkillFamily Family;

        /// <summary>
        /// The weapon class that can learn the skill when Family is WEAPON.
        /// </summary>
        [ProtoMember(11)]
        public WeaponType FamilyWeapon;

        /// <summary>
        /// The armor class that can learn the skill when Family is ARMOR.
        /// </summary>
        [ProtoMember(12)]
        public ArmorType FamilyArmor;

        /// <summary>
        /// Hidden skills are not listed to the player.
        /// </summary>
        [ProtoMember(13)]
        public bool IsHidden;

        [ProtoMember(14)]
        public int RequiredCharacterLevel;

        [ProtoMember(15)]
        public InputModeDefaultType InputModeDefault;

        [ProtoMember(16)]
        public bool CanRunDuringCast;

        /// <summary>
        /// Whether casting it ends a cast in progress.
        /// </summary>
        [ProtoMember(17)]
        public bool IsCancelingCasts;

        [ProtoMember(18)]
        public bool HasCastShaderEffect;

        // The values below start as empty values (reading 0) rather than null, so callers can read
        // them without checking; a value the server leaves out stays empty.
#pragma warning disable PBN0022
        [ProtoMember(19)]
        public SkillPointsValue EnergyCost = new SkillPointsValue();

        /// <summary>
        /// Seconds the cast takes.
        /// </summary>
        [ProtoMember(20)]
        public SkillPointsValue CastTime = new SkillPointsValue();

        /// <summary>
        /// Seconds until the skill can be cast again.
        /// </summary>
        [ProtoMember(21)]
        public SkillPointsValue Cooldown = new SkillPointsValue();

        [ProtoMember(22)]
        public SkillPointsValue ProjectileRange = new SkillPointsValue();

        [ProtoMember(23)]
        public SkillPointsValue ProjectileRadius = new SkillPointsValue();

        [ProtoMember(24)]
        public TargetPreviewType TargetPreview;

        /// <summary>
        /// Whether the preview always reaches the full range instead of following the cursor.
        /// </summary>
        [ProtoMember(25)]
        public bool TargetPreviewIsAlwaysMaxRange;

        [ProtoMember(26)]
        public SkillPointsValue TargetPreviewAoeRadius = new SkillPointsValue();

        [ProtoMember(27)]
        public SkillPointsValue TargetPreviewLineWidth = new SkillPointsValue();

        [ProtoMember(28)]
        public SkillPointsValue TargetPreviewConeRadius = new SkillPointsValue();

        /// <summary>
        /// Full opening angle of the cone in degrees.
        /// </summary>
        [ProtoMember(29)]
        public SkillPointsValue TargetPreviewConeAngle = new SkillPointsValue();

        [ProtoMember(30)]
        public SkillPointsValue TargetPreviewOrthoWidth = new SkillPointsValue();

        [ProtoMember(31)]
        public SkillPointsValue TargetPreviewOrthoLength = new SkillPointsValue();

        [ProtoMember(32)]
        public SkillPointsValue TargetPreviewTrapezoidStartDist = new SkillPointsValue();

        [ProtoMember(33)]
        public SkillPointsValue TargetPreviewTrapezoidLength = new SkillPointsValue();

        [ProtoMember(34)]
        public SkillPointsValue TargetPreviewTrapezoidStartWidth = new SkillPointsValue();

        [ProtoMember(35)]
        public SkillPointsValue TargetPreviewTrapezoidEndWidth = new SkillPointsValue();
#pragma warning restore PBN0022

        /// <summary>
        /// Further named values the description texts refer to, e.g. "damage".
        /// </summary>
        [ProtoMember(36)]
        public Dictionary<string, SkillPointsValue> Values;

        /// <summary>
        /// Skills that cannot be forgotten once learned.
        /// </summary>
        [ProtoMember(37)]
        public bool IsImpossibleToForget;

        private static readonly Regex placeholder = new Regex(@"\{([A-Za-z0-9_]+?)(_max)?\}");

        /// <summary>
        /// Description with its placeholders filled in: {name} becomes the value called name with
        /// skillPoints points spent, {name_max} the value with maxSkillPoints. Names are the keys
        /// of <see cref="Values"/> and energy_cost, cast_time and cooldown. Unknown placeholders
        /// stay as they are.
        /// </summary>
        public string DescriptionWithReplacements(int skillPoints, int maxSkillPoints)
        {
            return Replace(Description, skillPoints, maxSkillPoints);
        }

        /// <summary>
        /// ShortDescription with its placeholders filled in like
        /// <see cref="DescriptionWithReplacements"/>.
        /// </summary>
        public string ShortDescriptionWithReplacements(int skillPoints, int maxSkillPoints)
        {
            return Replace(ShortDescription, skillPoints, maxSkillPoints);
        }

        private string Replace(string text, int skillPoints, int maxSkillPoints)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            return placeholder.Replace(text, match =>
            {
                SkillPointsValue value = FindValue(match.Groups[1].Value);
                if (value == null)
                {
                    return match.Value;
                }
                int points = match.Groups[2].Success ? maxSkillPoints : skillPoints;
                return SkillPointsValue.Format(value.Get(points));
            });
        }

        private SkillPointsValue FindValue(string name)
        {
            SkillPointsValue value;
            if (Values != null && Values.TryGetValue(name, out value))
            {
                return value;
            }
            switch (name)
            {
                case "energy_cost":
                    return EnergyCost;
                case "cast_time":
                    return CastTime;
                case "cooldown":
                    return Cooldown;
                default:
                    return null;
            }
        }
    }
}
