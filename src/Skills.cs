/*
 * Keeps a lookup from skill id to definition, rebuilt from scratch whenever SkillDefinitions is
 * assigned. For unknown ids, GetById returns a fixed placeholder with id 0, while GetByIdOrNull
 * returns null.
 */
using System.Collections.Generic;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;

public class Skills : UKUnitySingletonManuallyCreated<Skills> {
	TalGameCommon.Data.SkillDefinitions skillDefinitions;
	public TalGameCommon.Data.SkillDefinitions SkillDefinitions {
		get { return skillDefinitions; }
		set { 
			skillDefinitions = value;
			this.Prepare();
		}
	}

	void Prepare() {
		this.skillMap.Clear();
		
		if (this.skillDefinitions != null) {
			foreach (TalGameCommon.Data.SkillDefinition skill in skillDefinitions.Definitions) {
				// Indexer assignment keeps the last definition when ids repeat, where Add would
				// throw.
				this.skillMap[skill.Id] = skill;
			}
		}
	}

	/// <summary>
	/// Every miss returns this one shared instance, so changing it affects all later misses.
	/// </summary>
	TalGameCommon.Data.SkillDefinition NoSkill = new TalGameCommon.Data.SkillDefinition() {
		Id = 0,
		Name = "no skill",
		Icon = "skill-none",
		Description = "this is no skill",
		ShortDescription = "this is no skill",
		Animation = "no-skill",
	};
	
	Dictionary<int, TalGameCommon.Data.SkillDefinition> skillMap = new Dictionary<int, SkillDefinition>();
	public TalGameCommon.Data.SkillDefinition GetById(int id) {
		if (this.skillMap.ContainsKey(id)) {
			return this.skillMap[id];
		}
		
		return NoSkill;
	}
	
	public TalGameCommon.Data.SkillDefinition GetByIdOrNull(int id) {
		if (this.skillMap.ContainsKey(id)) {
			return this.skillMap[id];
		}

		return null;
	}
}
