/*
 * Fills a skill detail panel from a SkillDefinition: icon, translated name, description, energy
 * cost, cast time, cooldown and the points the controlled body has spent on it. The spent points
 * come from the current body's skill status, and 0 is used whenever any part of that chain is
 * absent.
 */
using System.Linq;
using TalGameCommon.Data;
using TalGameCommon.Utils;
using UnityEngine;
using UnityEngine.UI;

public class UnityUISkillDetails : MonoBehaviour
{
	public Image Icon;
	public TMPro.TextMeshProUGUI Title;
	public TMPro.TextMeshProUGUI Description;
	public UnityUISkillIcon SkillIcon;
	public TMPro.TextMeshProUGUI SkillPoints;
	public TMPro.TextMeshProUGUI EnergyCost;
	public TMPro.TextMeshProUGUI CastTime;
	public TMPro.TextMeshProUGUI Cooldown;

	public void SetSkill(SkillDefinition def)
	{
		Icon.sprite = UKUnitySingletonManuallyCreated<UnityUISprites>.Instance.GetByName(def.Icon);
		UnityUIHelper.SetText(Title, Tr._(def.Name));
		// The description has placeholders filled with the spent points and the global cap per
		// skill, so it reflects the current level of the skill.
		UnityUIHelper.SetText(
			Description,
			def.DescriptionWithReplacements(
				GetSkillPoints(def),
				UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance.Balancing.MaxSkillPointsPerSkill
			)
		);
		SkillIcon.Sprite.sprite =
			UKUnitySingletonManuallyCreated<UnityUISprites>.Instance.GetByName(def.Icon);
		SkillIcon.SkillId = def.Id;
		EnergyCost.text = def.EnergyCost.ToString();
		// Times are shown with an "s" suffix, for example "1.5s".
		CastTime.text = string.Format("{0}s", def.CastTime.ToString());
		Cooldown.text = string.Format("{0}s", def.Cooldown.ToString());
		SkillPoints.text = GetSkillPoints(def).ToString();

		// The cast mode button is optional. When present, it is pointed at the same skill.
		var castModeButton = GetComponentInChildren<UnityUICastModeButton>();
		if (castModeButton != null)
		{
			castModeButton.SkillDefId = def.Id;
		}
	}

	/// <summary>
	/// Walks manager, main body state, skill status list and matching status in order. It returns 0
	/// at the first missing step, so a skill not yet learned shows 0 points.
	/// </summary>
	private int GetSkillPoints(SkillDefinition def)
	{
		var ucm = UKUnitySingletonManuallyCreated<LocalControlledManager>.Instance;
		if (ucm == null)
		{
			return 0;
		}
		var bodyState = ucm.GetMainControlledBodyState();
		if (bodyState == null)
		{
			return 0;
		}
		var skillsStatus = bodyState.SkillsStatus;
		if (skillsStatus == null)
		{
			return 0;
		}
		// If several statuses share the id, the first one is used.
		var skillStatus = skillsStatus.FirstOrDefault(it => it.Id == def.Id);
		if (skillStatus == null)
		{
			return 0;
		}
		return skillStatus.SkillPointsSpent;
	}
}
