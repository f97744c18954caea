/*
 * Reads the skill slots of the locally controlled body. GetBodyState takes the BodyState from the
 * LocalControlled singleton, and the other methods look up a slot's SkillCastStatus by index or by
 * skill id. Each returns null when the body or its skill list is missing.
 */
using System;
using System.Linq;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using TalGameCommon.Utils;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class LocalSkillsHelper {
	public static SkillDefinition GetSkillDefByNr(int skillNr) {
		var us = GetBodyState();
	    var skillsStatus = us != null ? us.SkillsStatus : null;
		// Requires the Skills singleton and an index in [0, Count); e.g. with three slots, 3
		// returns null.
		if (UKUnitySingletonManuallyCreated<Skills>.Instance != null && skillsStatus != null && skillNr >= 0 &&  skillNr < skillsStatus.Count) {
			var skillDefId = skillsStatus[skillNr].Id;
			return UKUnitySingletonManuallyCreated<Skills>.Instance.GetByIdOrNull(skillDefId);
		}
		return null;
	}

	public static SkillCastStatus GetSkillCastStatusByNr(int skillNr) {
		var us = GetBodyState();
		var skillsStatus = us != null ? us.SkillsStatus : null;
		if (UKUnitySingletonManuallyCreated<Skills>.Instance != null && skillsStatus != null && skillNr >= 0 && skillNr < skillsStatus.Count) {
			return skillsStatus[skillNr];
		}
		return null;
    }

    public static BodyState GetBodyState() {
        return (UKUnitySingletonManuallyCreated<LocalControlled>.Instance != null) ? UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBodyState() : null;
    }

    public static SkillCastStatus GetSkillCastStatusBySkillDefId(int skillDefId) {
	    var us = LocalSkillsHelper.GetBodyState();
	    var skillsStatus = us != null ? us.SkillsStatus : null;
	    if (UKUnitySingletonManuallyCreated<Skills>.Instance != null && skillsStatus != null) {
	        // Returns the first status with that id, or null if there is none.
	        return skillsStatus.FirstOrDefault(it => it.Id == skillDefId);
	    }
        return null;
    }


    public static bool IsChannelingByNr(int skillNr) {
		var cs = GetSkillCastStatusByNr(skillNr);
		return cs != null && cs.IsToggled;
	}

	/// <summary>
	/// Unlike the others, this doesn't require the Skills singleton, and it skips null entries; it
	/// returns the first matching slot index.
	/// </summary>
	public static int? GetNrBySkillId(int skillId) {
		var us = LocalSkillsHelper.GetBodyState();
		if (us != null && us.SkillsStatus != null) {
			for (var i = 0; i < us.SkillsStatus.Count; i++) {
				var it = us.SkillsStatus[i];
				if (it !=  null && it.Id == skillId) return i;
			}
		}

		return null;
	}

	public static float GetRemainingCooldownTimeByNr(int skillNr, double gameTime)
	{
		var cs = GetSkillCastStatusByNr(skillNr);
		if (cs != null) {
			return cs.CalculateRemainingCooldown(gameTime);
		}
		// A missing slot reads as an endless cooldown.
		return float.MaxValue;
	}
}
