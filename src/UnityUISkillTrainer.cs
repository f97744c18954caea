/*
 * Lets the player spread skill points over the skills their character may train, then sends the
 * result. RebuildFromTrainerItems reads the controlled body's level, weapon, armor and skill
 * statuses, builds one SkillPointInfo per eligible skill and hands the list to SetAvailableSkills,
 * which recreates the rows. Every row change calls back into RefreshPoints, which checks the
 * totals and enables Save. Update keeps a snapshot of level, weapon type and armor type and
 * rebuilds when any of them changes. OnButtonSave sends each row that has points above zero.
 */
using System.Collections.Generic;
using System.Linq;
using PrilaRia;
using TalGameCommon.Data;
using TalGameCommon.Game.Helpers;
using TalGameCommon.Utils;
using UnityEngine;
using UnityEngine.UI;

public class UnityUISkillTrainer : UnityUIItemContainer
{
    public struct SkillPointInfo
	{
		public Skill.SkillTrainerInfo Trainer;
		public int Points;
	}

    public Text LabelCharacterLevel;
    public Text LabelSkillPoints;
    public Text LabelSkillCount;

	public GameObject PanelSkills;
    public GameObject SkillTrainerDetailsTemplate;

	public Button ButtonSave;

	public Color ColorCorrect;
	public Color ColorInvalid;

	public Text LabelAttention;

	/// <summary>
	/// Budget shown as the denominator; it is replaced by the body's skill points on each rebuild.
	/// </summary>
	private int pointsTotal = 20;

	private List<UnityUISkillTrainerDetails> details = new List<UnityUISkillTrainerDetails>();
	/// <summary>
	/// Keyed by skill id and filled together with details, so RefreshPoints can look up each row's
	/// allowed range.
	/// </summary>
	private Dictionary<int, SkillPointInfo> infoMap = new Dictionary<int, SkillPointInfo>();

	private UnityUIWindow window = null;

	/// <summary>
	/// Snapshot compared in Update; because it starts at 0, a body above level 0 triggers a rebuild
	/// on the first frame it is read.
	/// </summary>
	private int levelAtRefresh = 0;
	private WeaponType weaponTypeAtRefresh;
	private ArmorType armorTypeAtRefresh;

    private UnityUIGameInterface gameInterface;

    void Start()
	{
        window = this.gameObject.GetComponentInParent<UnityUIWindow>();
        gameInterface = UnityUIGameInterface.Instance;

        Test();
	}

	private void Test()
	{
	}

    void OnEnable()
    {
        RefreshPoints();
    }

    public void OnSkillTrainerDetailsPointsChanged()
	{
		RefreshPoints();
	}

	void RefreshPoints()
	{
        if (GlobalBalancing.Instance == null ||
            GlobalBalancing.Instance.Balancing == null)
        {
            return;
        }



        // Checks run in the order points, cooldowns, skill count, and each one writes
        // LabelAttention, so the message of the last failing check is the one shown.
        bool valid = true;

		int pointsSpent = 0;
		int pointsRemain = pointsTotal;

		LabelAttention.text = "";

		foreach (var details in this.details)
		{
			pointsSpent += details.Points;
			pointsRemain -= details.Points;
		}

		// Example: a total of 20 with rows at 8 and 15 gives 23 spent and -3 remaining, so the
		// label turns invalid and Save is disabled.
		if (pointsSpent <= pointsTotal)
		{
			LabelSkillPoints.color = this.ColorCorrect;
		}
		else
		{
			LabelSkillPoints.color = this.ColorInvalid;
			LabelAttention.text = "You spend to many skill points.";
		}
        
		LabelSkillPoints.text = string.Format("{0} / {1}", pointsSpent.ToString(), pointsTotal.ToString());

		bool pointsLeftCorrect = pointsRemain >= 0;
		if (!pointsLeftCorrect)
		{
			valid = false;
		}

        if (gameInterface != null)
        {
            // Slots with Id 0 are skipped; any other slot still cooling down blocks saving.
            foreach (var skillSlot in gameInterface.SkillSlots)
			{
				if (skillSlot.Id > 0 && !skillSlot.IsAvailable)
				{
					LabelAttention.text = "Skills can not be changed while cooldowns are active.";
                    valid = false;
					break;
				}
			}
		}

		// The number of rows with points is capped at the balancing limit but never above 13; with
		// a limit of 10, eleven non-zero rows fail.
		if (details.Count(it => it.Points > 0) > Mathf.Min(13, GlobalBalancing.Instance.Balancing.MaxNumberOfSkillsToSpentPointsOn))
		{
			valid = false;
			LabelSkillCount.color = this.ColorInvalid;
			LabelAttention.text = "You selected to many skills.";
		}
		else
		{
			LabelSkillCount.color = this.ColorCorrect;
		}

		foreach (var details in this.details)
		{
			var info = this.infoMap[details.SkillId];
			bool isDetailValid = info.Trainer.MinSkillPoints <= details.Points && details.Points <= info.Trainer.MaxSkillPoints;
			// valid already carries earlier failures, including those of earlier rows, so once one
			// row is out of range every later row is also coloured invalid.
			details.SetValid(pointsLeftCorrect && isDetailValid && valid);

			if (!isDetailValid)
			{
				valid = false;
			}
		}

		this.ButtonSave.interactable = valid;

		LabelSkillCount.text = string.Format("{0} / {1}", details.Count(it => it.Points > 0), Mathf.Min(13, GlobalBalancing.Instance.Balancing.MaxNumberOfSkillsToSpentPointsOn));
	}

	public void SetCharacterLevel(int level)
	{
		LabelCharacterLevel.text = level.ToString();
	}

	public void SetAvailableSkills(IEnumerable<SkillPointInfo> skillInfos)
	{
		infoMap.Clear();
		// Old rows are destroyed before rebuilding. With duplicate skill ids both rows are made,
		// but infoMap keeps the last info.
		while (details.Count > 0)
		{
			GameObject.Destroy(details[0].gameObject);
			details.RemoveAt(0);
		}
		Vector3 pos = Vector3.zero;
		foreach (var info in skillInfos)
		{
            var obj = GameObject.Instantiate(this.SkillTrainerDetailsTemplate);
            var dets = obj.GetComponent<UnityUISkillTrainerDetails>();
			dets.SetSkill(info.Trainer.SkillId, info.Points, info.Trainer.MinSkillPoints, info.Trainer.MaxSkillPoints);
            obj.transform.position = pos;
			pos += new Vector3(0, obj.transform.position.y, 0);
            // Stretches the row to the panel's width while keeping its own height.
            obj.GetComponent<RectTransform>().sizeDelta = new Vector2(PanelSkills.GetComponent<RectTransform>().sizeDelta.x, obj.GetComponent<RectTransform>().sizeDelta.y);
            details.Add(dets);
            obj.transform.SetParent(PanelSkills.transform);
			infoMap[info.Trainer.SkillId] = info;
		}
		RefreshPoints();
	}

	public void SetTotalPoints(int points)
	{
		this.pointsTotal = points;

        RefreshPoints();
	}

	void RebuildFromTrainerItems()
    {
        if (LocalControlledManager.Instance == null)
        {
            return;
        }

        BodyState mainBody = LocalControlledManager.Instance.GetMainControlledBodyState();
        if (mainBody == null)
        {
            return;
        }

        List<SkillCastStatus> status = mainBody.SkillsStatus;

        Body body = LocalControlledManager.Instance.GetMainControlledLastReceivedBody();
        if (body == null || body.Progress == null)
        {
            return;
        }

        levelAtRefresh = body.Progress.Level;
        weaponTypeAtRefresh = body.Weapon.Type;
        armorTypeAtRefresh = body.Armor.Type;

        SetCharacterLevel(body.Progress.Level);
        // This refresh still runs against the old rows; SetAvailableSkills refreshes again once
        // the new rows exist.
        SetTotalPoints(body.Progress.SkillPoints);

        List<SkillPointInfo> skillsPointInfo = new List<SkillPointInfo>();

        var skillDefinitions = Skills.Instance.SkillDefinitions;
        // Every listed skill gets the same ceiling: the trainer level derived from this
        // container's items.
        int trainerLevel = SkillPointsHelper.GetTrainerLevelFromTrainer(EnumItemsWithDefinitions());

        foreach (var skillDef in skillDefinitions.Definitions)
        {
            // Current points come from the cast status with the same id, or 0 without one. Only
            // skills of the body's armor and weapon family whose required character level is
            // reached are listed.
            SkillCastStatus cast = status != null ? status.FirstOrDefault(it => it.Id == skillDef.Id) : null;

            //only add the skill family of the character armor and weapon type
            if( SkillPointsHelper.IsSkillFamilyValidForCharacter(body.Armor.Type, body.Weapon.Type, skillDef) && body.Progress.Level >= skillDef.RequiredCharacterLevel )            
            skillsPointInfo.Add(new SkillPointInfo
            {
                Points = cast != null ? cast.SkillPointsSpent : 0,
                Trainer = new Skill.SkillTrainerInfo
                {
                    SkillId = skillDef.Id,
                    MinSkillPoints = 0,
                    MaxSkillPoints = trainerLevel,
                    RequiredCharacterLevel = 0
                }
            });
        }

        SetAvailableSkills(skillsPointInfo);
    }

	/// <summary>
	/// RefreshPoints still runs when the rebuild returns early, so the existing rows are
	/// revalidated.
	/// </summary>
	public override void Refresh()
	{
		RebuildFromTrainerItems();
		RefreshPoints();
	}

    public override void CloseContainer()
    {
        if (window != null)
        {
            window.Close();
        }
    }

    public void OnButtonSave()
	{
		if(PrilaRia.InGameState.Instance == null || Game.Instance == null)
		{
			return;
		}

		// Rows at zero are left out of the sent map.
		Dictionary<int, int> savePointsMap = new Dictionary<int, int>();

		foreach (var details in this.details)
		{
			if (details.Points > 0)
			{
				savePointsMap[details.SkillId] = details.Points;
			}
		}
		PrilaRia.InGameState.Instance.SendSkillPointsSpent(Game.Instance, ItemContainerId, savePointsMap);
	}

	public void OnButtonCancel()
	{
		this.gameObject.GetComponentInParent<UnityUIWindow>().Close();
	}

	public override void Update()
	{
		base.Update();

        if (LocalControlledManager.Instance == null)
        {
            return;
        }

        if (LocalControlledManager.Instance.GetMainControlledBodyState() == null)
        {
            return;
        }

        Body body = LocalControlledManager.Instance.GetMainControlledLastReceivedBody();
        if (body == null || body.Progress == null)
        {
            return;
        }

        bool needRefresh = false;
        if (levelAtRefresh != body.Progress.Level)
        {
            needRefresh = true;
        }
        if (weaponTypeAtRefresh != body.Weapon.Type)
        {
            needRefresh = true;
        }
        if (armorTypeAtRefresh != body.Armor.Type)
        {
            needRefresh = true;
        }
        if (needRefresh)
        {
            Refresh();
        }
	}
}
