using TalGameCommon.Data;

namespace TalGameCommon.Utils
{
    /// <summary>
    /// A skill as the interface looks at it: a <see cref="SkillDefinition"/> seen through the few
    /// properties the skill widgets read. A definition converts to a Skill implicitly, so a lookup
    /// by id can be assigned to a Skill variable (null stays null).
    /// </summary>
    public class Skill
    {
        /// <summary>
        /// What a skill trainer offers for one skill: how many points can be spent on it at the
        /// trainer, and from which character level.
        /// </summary>
        public class SkillTrainerInfo
        {
            public int SkillId;
            public int MinSkillPoints;
            public int MaxSkillPoints;
            public int RequiredCharacterLevel;
        }

        private readonly SkillDefinition definition;

        public Skill(SkillDefinition definition)
        {
            this.definition = definition;
        }

        public SkillDefinition Definition
        {
            get { return definition; }
        }

        public int Id
        {
            get { return definition.Id; }
        }

        /// <summary>
        /// How the skill is cast when the player has not chosen a cast mode for it.
        /// </summary>
        public SkillDefinition.InputModeDefaultType InputModeDefault
        {
            get { return definition.InputModeDefault; }
        }

        public static implicit operator Skill(SkillDefinition definition)
        {
            return definition != null ? new Skill(definition) : null;
        }
    }
}
