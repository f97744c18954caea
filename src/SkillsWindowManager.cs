/*
 * Opens and closes the single skills window for the locally controlled body, and toggles it on the
 * "cmd.skills" message. Opening builds the window from the "Skills" template and fills it with the
 * definition of each skill on the body's skill belt, looked up through Skills. It also subscribes
 * to the window's close event, so the stored reference is cleared when the user closes the window.
 * CloseSkills detaches that handler before closing, so a closing done in code does not also run
 * it.
 */
using System.Collections.Generic;
using PrilaRia;
using TalGameCommon.Data;
using UnityEngine;
using TalGameCommon.Utils;

public class SkillsWindowManager : UKUnitySingletonManuallyCreated<SkillsWindowManager> {
	UnityUIWindow skillWindow = null;

	public bool IsSkillsOpen {
		get {
			// Unity's overloaded null check makes this false once the window component has been
			// destroyed, even if the field was never cleared.
			return skillWindow != null && skillWindow.gameObject != null;
		}
	}

	public string LangAbilityInformation;
	public string LangHelp;
	void Start() {
		UKMessenger.AddListener("cmd.skills", gameObject, new UKCallback(() => {
			ToggleSkills();
		}));
	}

	public void ToggleSkills() {
		if (IsSkillsOpen) {
			CloseSkills();
		} else {
			OpenSkills();
		}
	}

	void Window_EvClose(UnityUIWindow window) {
		UnityUISkills unityUISkills = window.GetComponent<UnityUISkills>();
		// The reference is cleared only when the closing window hosts skills content.
		if(unityUISkills == null) {
			return;
		}
		
		skillWindow = null;
	}

	public void CloseSkills() {
		// Errors from a null or already destroyed window are swallowed; the field is cleared
		// either way.
		try {
			skillWindow.EvClose -= Window_EvClose;
			skillWindow.Close();
		} catch {}finally {
			skillWindow = null;
		}
	}

	public void OpenSkills() {
		// Without a local body whose skill belt has a skill list, there is nothing to show, so no
		// window opens.
		if (LocalControlled.Instance == null || LocalControlled.Instance.GetBody() == null || LocalControlled.Instance.GetBody().SkillBelt == null || LocalControlled.Instance.GetBody().SkillBelt.Skills == null) {
			return;
		}

	 	// Any previous window is closed first, so at most one is tracked.
	 	CloseSkills();

		GameObject skillsWindowContent = GameObject.Instantiate(UnityUITemplates.Instance.GetByName("Skills"));
		UnityUISkills skills = skillsWindowContent.GetComponent<UnityUISkills>();
		UnityUIProperties skillsWindowProperty = skillsWindowContent.GetComponent<UnityUIProperties>();

		UnityUIWindow skillWindow = UnityUIWindowManager.Instance.CreateWindow(skillsWindowProperty, Tr._(LangAbilityInformation), null, Tr._(LangHelp), "WindowDefault", skillsWindowContent, "skills", 0, 16, 16);
		this.skillWindow = skillWindow;
		
		List<SkillDefinition> knownSkillDef = new List<SkillDefinition>();
		
		SkillBelt skillBelt = LocalControlled.Instance.GetBody().SkillBelt;

		for (int i = 0; i < skillBelt.Skills.Count; i++) {
			// Unknown ids become the shared placeholder, so the list has one entry per belt slot.
			TalGameCommon.Data.SkillDefinition skillDef = Skills.Instance.GetById(skillBelt.Skills[i].Id);
			knownSkillDef.Add(skillDef);
		}
		skills.SetSkillDefinitions(knownSkillDef);

		skillWindow.EvClose += Window_EvClose;
		skillWindow.SetTitle(Tr._(LangAbilityInformation));
	}

	void RefreshSkillList(TalGameCommon.Data.Body body, TalGameCommon.Data.SkillBelt belt, UnityUISkillTable skillTable) {
		List<UnityUISkillTable.Entry> entries = new List<UnityUISkillTable.Entry>();

		// Builds a row for every known skill. Weapon- or armor-family skills are skipped when they
		// don't match the body's current weapon or armor type; for example, a weapon skill for a
		// different weapon type is left out.
		if (belt.KnownSkillDefIdLevelMap != null) {
			foreach (TalGameCommon.Data.SkillDefinition skillDef in Skills.Instance.SkillDefinitions.Definitions) {
				int? knownSkillLevel = belt.GetKnownSkillLevel(skillDef.Id);
				if (knownSkillLevel.HasValue) {
					if (skillDef.Family == TalGameCommon.Data.SkillFamily.WEAPON && skillDef.FamilyWeapon != body.Weapon.Type) {
						continue;
					}
					if (skillDef.Family == TalGameCommon.Data.SkillFamily.ARMOR && skillDef.FamilyArmor != body.Armor.Type) {
						continue;
					}

					string familyText = "-";
					if (skillDef.Family == TalGameCommon.Data.SkillFamily.WEAPON) {
						familyText = UnityUIHelper.UppercaseFirst(skillDef.FamilyWeapon.ToString());
					} else if (skillDef.Family == TalGameCommon.Data.SkillFamily.ARMOR) {
						familyText = UnityUIHelper.UppercaseFirst(skillDef.FamilyArmor.ToString());
					}

					entries.Add(new UnityUISkillTable.Entry(){
						SkillDefinitionId = skillDef.Id,
						Icon = skillDef.Icon,
						Dragable = false,
						Name = skillDef.Name,
						Description = skillDef.DescriptionWithReplacements(0, GlobalBalancing.Instance.Balancing.MaxSkillPointsPerSkill),
						Set = familyText,
						EnergyCost = skillDef.EnergyCost.ToRangeString(),
						CastTime = skillDef.CastTime.ToRangeString(),
						RecastTime = skillDef.Cooldown.ToRangeString(),
						Action = null,
						Level = knownSkillLevel.Value,
					});
				}
			}

			if(skillTable != null && skillTable.List != null) {
				// Rows are replaced only when the belt has a known-skill map; otherwise the table
				// keeps its old rows.
				skillTable.List.set = entries;
			}
		}
	}
}
