/*
 * Fills a status panel for one body, chosen by BodyId, with level, experience, rested multipliers,
 * skill-belt limits and combat stats. Start takes the last known Body from DataServiceBodyUpdates
 * and the global Balancing and draws once. It then listens for "ui.body.updateAll" and redraws
 * only when the received body has the same Id. Refresh writes every label from the current body
 * and ends by setting the parent UnityUIWindow's title and subtitle. The progress and skill-belt
 * sections are skipped when those parts of the body are null, while the stat labels are written on
 * every call.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

using TalGameCommon.Utils;
using TalGameCommon.Data;

public class UnityUIStats : MonoBehaviour
{
    [Header("Experience")]
    public TextMeshProUGUI TextLevel;
    public TextMeshProUGUI TextExperience;
    public Scrollbar StatusExperience;

    [Header("Multiplier")]
    public TextMeshProUGUI ActiveXPNumber;
    public TextMeshProUGUI ActiveRestedDescription;
    public TextMeshProUGUI ItemXPNumber;
    public TextMeshProUGUI ItemRestedDescription;

    [Header("Abilities")]
    public TextMeshProUGUI TotalAbilityRanksTitle;
    public TextMeshProUGUI TotalAbilityRanksNumber;
    public TextMeshProUGUI RankPerAbilitiesTitle;
    public TextMeshProUGUI RankPerAbilitiesNumber;
    public TextMeshProUGUI KnownAbilitiesTitle;
    public TextMeshProUGUI KnownAbilitiesNumber;

    public TextMeshProUGUI WeaponAbilitySlotsTitle;
    public TextMeshProUGUI WeaponAbilitySlotsNumber;
    public TextMeshProUGUI ArmorAbilitySlotsTitle;
    public TextMeshProUGUI ArmorAbilitySlotsNumber;


    [Header("Stats")]
    public TextMeshProUGUI HealthTitle;
    public TextMeshProUGUI HealthNumber;
    public TextMeshProUGUI EnergyTitle;
    public TextMeshProUGUI EnergyNumber;
    public TextMeshProUGUI DeterminationTitle;
    public TextMeshProUGUI DeterminationNumber;

    public TextMeshProUGUI RunSpeedTitle;
    public TextMeshProUGUI RunSpeedNumber;
    public TextMeshProUGUI AbilitySpeedTitle;
    public TextMeshProUGUI AbilitySpeedNumber;
    public TextMeshProUGUI CooldownSpeedTitle;
    public TextMeshProUGUI CooldownSpeedNumber;

    public TextMeshProUGUI PhysicalResistanceTitle;
    public TextMeshProUGUI PhysicalResistanceNumber;
    public TextMeshProUGUI MentalResistanceTitle;
    public TextMeshProUGUI MentalResistanceNumber;

    [Header("Translation")]
    public string LangLevel = null;
    public string LangXp = null;
    public string LangAbilityPoints = null;
    public string LangMaximumLevel = null;
    public string LangWeaponAbility = null;
    public string LangArmorAbility = null;
    public string LangAbilityMemorizable = null;
    public string LangHealth = null;
    public string LangEnergy = null;
    public string LangDetermination = null;
    public string LangRunSpeed = null;
    public string LangAbilitySpeed = null;
    public string LangCooldownSpeed = null;
    public string LangPhysicalResistance = null;
    public string LangMentalResistance = null;
    public string LangRested = null;
    public string LangExhausted = null;

    /// <summary>
    /// Id of the body shown. It selects the first snapshot in Start and filters the update
    /// messages.
    /// </summary>
    public int BodyId;

    UnityUIWindow window;
    Body body;
    /// <summary>
    /// Read once in Start and never replaced by the listener. It supplies the base factors for the
    /// ability speed and cooldown speed numbers.
    /// </summary>
    Balancing globalBalancing;
	void Start () {
        body = DataServiceBodyUpdates.Instance.GetLastUpdate(BodyId);
        globalBalancing = GlobalBalancing.Instance.Balancing;
        Refresh();
        // Each matching message replaces the stored body and redraws the whole panel; messages for
        // other bodies are ignored.
        UKMessenger.AddListener<Body>("ui.body.updateAll", gameObject,  b => {
            if (b.Id == BodyId) {
                body = b;
                Refresh();
            }
        });
	}

    void Refresh() {
        // Nothing is drawn while no body is stored; the listener calls Refresh again once a
        // matching body arrives.
        if (body == null)
            return;

        // The window is looked up on the first Refresh that passes the body check and is reused
        // afterwards.
        if (window == null)
            window = GetComponentInParent<UnityUIWindow>();

            if (body.Progress != null) {
                var prog = body.Progress;

                UnityUIHelper.SetTextFormat(TextLevel, "{0} {1:0}", LangLevel._(), prog.Level);
                // Shows experience relative to the start of the current level. With level start
                // 1000, current 1300 and next level 2000 it prints 300 / 1000. The percentage
                // comes from XpProgress, not from these numbers.
                UnityUIHelper.SetTextFormat(TextExperience, "{0:0} / {1:0} {2} ({3:0}%)", prog.XpCurrent - prog.XpCurrentLevelStart,
                    prog.XpNextLevel - prog.XpCurrentLevelStart, LangXp._(), prog.XpProgress * 100f);

                // Uses the same two differences as the text, so the bar matches the first two
                // numbers shown.
                StatusExperience.size = (prog.XpCurrent - prog.XpCurrentLevelStart) / (prog.XpNextLevel - prog.XpCurrentLevelStart);

                // Multipliers are stored as fractions, so 1.5 is shown as 150%.
                UnityUIHelper.SetTextFormat(ActiveXPNumber, "{0:0}%", prog.XpActivitiesMultiplier * 100f);
                UnityUIHelper.SetTextFormat(ItemXPNumber, "{0:0}%", prog.XpConsumableMultiplier * 100f);

                // While rested activity remains, the rested text gets that remaining count as its
                // argument. At zero, the exhausted text gets a fixed hour count with the
                // "TIME.HOURS" unit instead. The item block below does the same for consumables.
                if (prog.XpAcitivitiesRemainingRested > 0)
                    UnityUIHelper.SetTextFormat(ActiveRestedDescription, LangRested._(), prog.XpAcitivitiesRemainingRested);
                else
                    UnityUIHelper.SetTextFormat(ActiveRestedDescription, LangExhausted._(), string.Format("{0} {1}", 24, "TIME.HOURS"._()));

                if (prog.XpConsumableRemainingRested > 0)
                    UnityUIHelper.SetTextFormat(ItemRestedDescription, LangRested._(), prog.XpConsumableRemainingRested);
                else
                    UnityUIHelper.SetTextFormat(ItemRestedDescription, LangExhausted._(), string.Format("{0} {1}", 24, "TIME.HOURS"._()));
            }

            if (body.SkillBelt != null) {
                var belt = body.SkillBelt;
                
                UnityUIHelper.SetText(TotalAbilityRanksTitle, LangAbilityPoints._());
                UnityUIHelper.SetTextFormat(TotalAbilityRanksNumber, "{0:0}", belt.MaxTotalSkillLevels);

                UnityUIHelper.SetText(RankPerAbilitiesTitle, LangMaximumLevel._());
                UnityUIHelper.SetTextFormat(RankPerAbilitiesNumber, "{0:0}", belt.MaxPerSkillLevels);

                UnityUIHelper.SetText(KnownAbilitiesTitle, LangAbilityMemorizable._());
                UnityUIHelper.SetTextFormat(KnownAbilitiesNumber, "{0:0}", belt.MaxNumberOfKnownSkills);

                UnityUIHelper.SetText(WeaponAbilitySlotsTitle, LangWeaponAbility._());
                UnityUIHelper.SetTextFormat(WeaponAbilitySlotsNumber, "{0:0}", belt.MaxActiveWeaponSkillSlots);

                UnityUIHelper.SetText(ArmorAbilitySlotsTitle, LangArmorAbility._());
                UnityUIHelper.SetTextFormat(ArmorAbilitySlotsNumber, "{0:0}", belt.MaxActiveArmorSkillSlots);
            }

            UnityUIHelper.SetText(HealthTitle, LangHealth._());
            UnityUIHelper.SetTextFormat(HealthNumber, "{0:0}", body.Health.Max);

            UnityUIHelper.SetText(EnergyTitle, LangEnergy._());
            UnityUIHelper.SetTextFormat(EnergyNumber, "{0:0}", body.Energy.Max);

            UnityUIHelper.SetText(DeterminationTitle, LangDetermination._());
            // Determination is scaled by 1000, so 0.05 prints as 50. The immunity duration is
            // rounded to a whole number by the "0." format.
            UnityUIHelper.SetTextFormat(DeterminationNumber, "{0:0} ({1:0.} {2} {3})", body.Determination * 1000f, 
                body.DeterminationImmunityDuration, "INGAME_UI.SECOND_SHORT"._(), "INGAME_UI.IMMUNE"._());

            UnityUIHelper.SetText(RunSpeedTitle, LangRunSpeed._());
            UnityUIHelper.SetTextFormat(RunSpeedNumber, "{0:0}", body.BaseMaxSpeed * 100f);

            UnityUIHelper.SetText(AbilitySpeedTitle, LangAbilitySpeed._());
        // Adds the global factor as a percentage to the body's cast speed scaled by 1000. A factor
        // of 1.0 and a cast speed of 0.02 give 100 + 20 = 120.
        UnityUIHelper.SetTextFormat(AbilitySpeedNumber, "{0:0}", globalBalancing.AbilitySpeedFactor * 100f + body.CastSpeed * 1000f);

            UnityUIHelper.SetText(CooldownSpeedTitle, LangCooldownSpeed._());
        // Same sum as ability speed, using the cooldown factor and the body's RefreshSpeed.
        UnityUIHelper.SetTextFormat(CooldownSpeedNumber, "{0:0}", globalBalancing.CooldownSpeedFactor * 100f + body.RefreshSpeed * 1000f);

            UnityUIHelper.SetText(PhysicalResistanceTitle, LangPhysicalResistance._());
            UnityUIHelper.SetTextFormat(PhysicalResistanceNumber, "{0:0}", body.PhysicalResistance * 1000f);

            UnityUIHelper.SetText(MentalResistanceTitle, LangMentalResistance._());
            UnityUIHelper.SetTextFormat(MentalResistanceNumber, "{0:0}", body.MentalResistance * 1000f);

            // Runs on every Refresh, so the subtitle follows the Name of the latest body received.
            window.SetTitle("INGAME_UI.STATUS"._());
            window.SetSubtitle(body.Name);
    }
}
