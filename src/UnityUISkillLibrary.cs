/*
 * Shows the local player's skill library: the learned-skill count, known versus visible skills per
 * armor and weapon family, container capacity, and a table of known skills that can be forgotten.
 * Start builds the table from a template and schedules Refresh every three seconds. Refresh reads
 * the skill belt of the locally controlled body, fills the text fields, then calls
 * RefreshSkillList to rebuild the table rows. Learning from a clicked pattern item and confirmed
 * forgetting both send a request, refresh on success and broadcast the error message on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PrilaRia;
using TalGameCommon.Data;
using TalGameCommon.Data.Item;
using TalGameCommon.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UnityUISkillLibrary : UnityUIItemContainer
{
    public UnityUIItemList Patterns;

    public Text TextLearned;

    public Text TextArmor;
    public Text TextArmorPoints;
    public Text TextWeapon;
    public Text TextWeaponPoints;
    public Text TextCapacity;

    public Color ColorNormal = new Color(0.25f, 0.25f, 0.25f, 1);
    public Color ColorFull = Color.red;

    public GameObject SkillTableTemplate;
    public GameObject SkillTableRect;

    private UnityUISkillTable knownSkillsTable;

    private void Start()
    {
        // Invoked by method name, so renaming Refresh silently stops the timer; the first timed
        // call comes three seconds after Start.
        InvokeRepeating("Refresh", 3, 3);

        // The table must exist before the Refresh call below, because RefreshSkillList writes its
        // rows into knownSkillsTable.
        GameObject newSkillTable = GameObject.Instantiate(SkillTableTemplate);
        newSkillTable.transform.SetParent(SkillTableRect.transform);
        newSkillTable.ResetTransformLocal();
        knownSkillsTable = newSkillTable.GetComponentInChildren<UnityUISkillTable>();
        Refresh();
    }

    public override void Refresh()
    {
        // Each early return leaves the texts and table as they were when the window is hidden or
        // there is no body or skill belt yet.
        if (!gameObject.activeInHierarchy)
            return;

        if (LocalControlled.Instance == null || LocalControlled.Instance.GetBody() == null)
            return;

        Body body = LocalControlled.Instance.GetBody();
        if (body.SkillBelt == null)
            return;

        if (!gameObject.activeInHierarchy)
            return;

        SkillBelt skillBelt = body.SkillBelt;

        TextLearned.text = string.Format("{0} / {1}", skillBelt.NumberOfKnownSkills, skillBelt.MaxNumberOfKnownSkills);

        StringBuilder builder = new StringBuilder();
        StringBuilder numberBuilder = new StringBuilder();
        SkillDefinition[] definitions = Skills.Instance.SkillDefinitions.Definitions;
        // Names go into one builder and counts into the other, one line each, so the label and
        // number texts line up row by row. For example, a family with 5 visible definitions and 2
        // known adds its name line and a "2 / 5" line.
        foreach (ArmorType armor in Enum.GetValues(typeof(ArmorType)).Cast<ArmorType>())
        {
            int known = skillBelt.CountKnownSkillsOfArmorFamily(armor, definitions);
            // Hidden definitions are left out of the total, and families with none visible get no
            // row in either text.
            int all = definitions.Count((it) => it.Family == SkillFamily.TypeArmor && it.FamilyArmor == armor && !it.IsHidden);
            if (all > 0)
            {
                builder.AppendFormat("{0}\n", armor.ToString().UppercaseFirst(), known, all);
                numberBuilder.AppendFormat("{1} / {2}\n", armor.ToString().UppercaseFirst(), known, all);
            }
        }
        TextArmor.text = builder.ToString();
        TextArmorPoints.text = numberBuilder.ToString();

        builder = new StringBuilder();
        numberBuilder = new StringBuilder();
        // Same two-column build as the armor loop, for weapon families.
        foreach (WeaponType weapon in Enum.GetValues(typeof(WeaponType)).Cast<WeaponType>())
        {
            int known = skillBelt.CountKnownSkillsOfWeaponFamily(weapon, definitions);
            int all = definitions.Count((it) => it.Family == SkillFamily.TypeWeapon && it.FamilyWeapon == weapon && !it.IsHidden);
            if (all > 0)
            {
                builder.AppendFormat("{0}\n", weapon.ToString().UppercaseFirst(), known, all);
                numberBuilder.AppendFormat("{1} / {2}\n", weapon.ToString().UppercaseFirst(), known, all);
            }
        }

        TextWeapon.text = builder.ToString();
        TextWeaponPoints.text = numberBuilder.ToString();

        TextCapacity.text = string.Format("{0}: {1} / {2}", Tr._("INGAME_UI.CAPACITY"), Capacity, MaxCapacity);
        // The capacity text switches to ColorFull once Capacity reaches MaxCapacity.
        TextCapacity.color = Capacity < MaxCapacity ? ColorNormal : ColorFull;
        RefreshSkillList(skillBelt);
    }

    private void RefreshSkillList(SkillBelt belt)
    {
        // The list is rebuilt on every refresh and replaces the table's whole set, so rows of
        // forgotten skills disappear.
        List<UnityUISkillTable.Entry> knownSkillList = new List<UnityUISkillTable.Entry>();

        // Without a known-skill map the table keeps its previous rows.
        if (belt.KnownSkillDefIdLevelMap != null)
        {
            foreach (var definition in Skills.Instance.SkillDefinitions.Definitions)
            {
                // A null level means the skill is not known; rows follow the order of the
                // definitions array.
                int? skillLevel = belt.GetKnownSkillLevel(definition.Id);
                if (skillLevel != null && !definition.IsHidden)
                {
                    // Copied into locals so the forget closure below captures this definition's
                    // values.
                    int skillId = definition.Id;
                    string skillName = definition.Name;
                    // Skills in neither a weapon nor an armor family show "-" as their set.
                    string family = "-";

                    if (definition.Family == SkillFamily.TypeWeapon)
                        family = definition.FamilyWeapon.ToString().UppercaseFirst();
                    else if (definition.Family == SkillFamily.TypeArmor)
                        family = definition.FamilyArmor.ToString().UppercaseFirst();

                    knownSkillList.Add(new UnityUISkillTable.Entry
                    {
                        SkillDefinitionId = definition.Id,
                        Icon = definition.Icon,
                        Dragable = false,
                        Name = definition.Name,
                        Description = definition.DescriptionWithReplacements(skillLevel.Value, GlobalBalancing.Instance.Balancing.MaxSkillPointsPerSkill),
                        Set = family,
                        EnergyCost = definition.EnergyCost.ToRangeString(),
                        CastTime = definition.CastTime.ToRangeString(),
                        RecastTime = definition.Cooldown.ToRangeString(),
                        Action = () =>
                        {
                            // Forgetting first asks for confirmation; only the yes callback sends
                            // the request, with the Patterns container id.
                            UnityUIPopupYesNo.Instance.Open("forget", string.Format(Tr._("INGAME_UI.FORGET_SKILL"), Tr._(skillName)),
                                string.Format(Tr._("INGAME_UI.FORGET_SKILL_QUESTION"), Tr._(skillName)),
                                Tr._("INGAME_UI.YES_FORGET_SKILL"), Tr._("INGAME_UI.NO"),
                                () =>
                                {
                                    InGameState.Instance.DeferredSendForgetSkill(Game.Instance, skillId, Patterns.ItemContainerId).Done(response =>
                                    {
                                        Refresh();
                                    }).Fail(response => UKMessenger.Broadcast("popup.show", response.DebugMessage));
                                });
                        }
                    });

                }
            }

            knownSkillsTable.List.@set = knownSkillList;
        }
    }

    /// <summary>
    /// Ids not found among the Patterns items are ignored; the request carries the item's
    /// definition id, not the item id.
    /// </summary>
    public void OnItemClick(int itemId)
    {
        Item item = Patterns.Items.FirstOrDefault((it) => it.Id == itemId);

        if (item == null)
            return;

        InGameState.Instance.DeferredSendLearnSkillFromPatternItem(Game.Instance, Patterns.ItemContainerId, item.DefinitionId).Done(response =>
        {
            Refresh();
        }).Fail(response => UKMessenger.Broadcast("popup.show", response.DebugMessage));

    }

    public override void CloseContainer()
    {
        // Closes the enclosing window if there is one; otherwise nothing happens.
        UnityUIWindow window = this.GetComponentInParent<UnityUIWindow>();
        if (window != null)
            window.Close();
    }

}
