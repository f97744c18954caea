/*
 * Keeps the HUD's health, energy, regeneration, determination and progress values current from
 * messenger events, and derives sprite names for the regeneration icons from them. A failed skill
 * use fills LastSkillFailedString and sets SkillRecentlyFailed for PopupDisplayTime seconds;
 * further failures during that time are ignored.
 */
using System.Text;
using PrilaRia;
using TalGameCommon.Data;
using UnityEngine;

public class UIDataHealthEnergy : MonoBehaviour
{
	public float HealthCurrent;

	public float HealthMax;

	public float EnergyCurrent;

	public float EnergyMax;

	private float healthReg;

	private float energyReg;

	/// <summary>
	/// Regeneration is divided by this before being rounded to a sprite step.
	/// </summary>
	private float regDivider = 5f;

	public int Level = 1;

	public float DeterminationCurrent;

	public float DeterminationMax = 1f;

	public bool SkillRecentlyFailed;

	public float PopupDisplayTime = 1f;

	public string LastSkillFailedString = "";

	public float ExpLevelProgress;

	private void Start()
	{
		UKMessenger.AddListener("ui.health", base.gameObject, delegate(float current, float max)
		{
			HealthCurrent = current;
			HealthMax = max;
		});
		UKMessenger.AddListener("ui.energy", base.gameObject, delegate(float current, float max)
		{
			EnergyCurrent = current;
			EnergyMax = max;
		});
		UKMessenger.AddListener("ui.reg_health", base.gameObject, delegate(float current)
		{
			healthReg = current;
		});
		UKMessenger.AddListener("ui.reg_energy", base.gameObject, delegate(float current)
		{
			energyReg = current;
		});
		UKMessenger.AddListener("ui.determination", base.gameObject, delegate(float current)
		{
			DeterminationCurrent = current;
		});
		UKMessenger.AddListener("ui.progress", base.gameObject, delegate(CharacterProgress progress)
		{
			ExpLevelProgress = progress.XpProgress;
			Level = progress.Level;
		});
		UKMessenger.AddListener("ui.skill_fail_energy", base.gameObject, delegate(string name, float energyNeeded)
		{
			SkillFailedEnergy(name, energyNeeded);
		});
		UKMessenger.AddListener("ui.skill_fail_cooldown", base.gameObject, delegate(string name, double cooldown)
		{
			// The cooldown arrives as a double and is narrowed to float here.
			float cooldown2 = (float)cooldown;
			SkillFailedCooldown(name, cooldown2);
		});
	}

	public string RegHealthSpriteName => DetermineSpriteName("health", healthReg / regDivider);

	public string RegEnergySpriteName => DetermineSpriteName("energy", energyReg / regDivider);

	/// <summary>
	/// A healthReg of 12 gives 12 / 5 = 2.4, which rounds to 2 and yields "reg_h_plus_2". An
	/// energyReg of -50 gives -10, clamped to -8, for "reg_e_minus_8". Zero gives "reg_h_0", with
	/// no sign word.
	/// </summary>
	private string DetermineSpriteName(string type, float ressource)
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append("reg_");
		// Any other type adds no letter, giving names like "reg_plus_2".
		if (type == "health")
		{
			stringBuilder.Append("h_");
		}
		else if (type == "energy")
		{
			stringBuilder.Append("e_");
		}
		// RoundToInt rounds halves to the even number, so 2.5 becomes 2 before clamping to the
		// range -8 to 8.
		int num = Mathf.Clamp(Mathf.RoundToInt(ressource), -8, 8);
		if (num < 0)
		{
			stringBuilder.Append("minus_");
		}
		else if (num > 0)
		{
			stringBuilder.Append("plus_");
		}
		stringBuilder.Append(Mathf.Abs(num));
		return stringBuilder.ToString();
	}

	public void SkillFailedEnergy(string name, float energyNeeded)
	{
		if (!SkillRecentlyFailed)
		{
			SkillRecentlyFailed = true;
			// The "0." format drops decimals, so a needed energy of 12.6 shows as 13.
			LastSkillFailedString = $"{name} ({energyNeeded:0.} energy)";
			Invoke("turnOffDisplay", PopupDisplayTime);
		}
	}

	public void SkillFailedCooldown(string name, float cooldown)
	{
		if (!SkillRecentlyFailed)
		{
			SkillRecentlyFailed = true;
			// Shows one decimal, so a 2.34-second cooldown shows as 2.3.
			LastSkillFailedString = $"{name} ({cooldown:0.0} seconds)";
			Invoke("turnOffDisplay", PopupDisplayTime);
		}
	}

	/// <summary>
	/// Called by name through Invoke after PopupDisplayTime. It clears the popup so the next
	/// failure can be shown.
	/// </summary>
	private void turnOffDisplay()
	{
		SkillRecentlyFailed = false;
		LastSkillFailedString = "";
	}
}
