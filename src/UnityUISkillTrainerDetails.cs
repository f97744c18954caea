/*
 * One row of the skill trainer that holds the points for one skill, clamped to the range SetSkill
 * gives it. The add and remove buttons change the points, clamp them and then ask the parent
 * UnityUISkillTrainer to revalidate, which answers through SetValid.
 */
using PrilaRia;
using UnityEngine;
using UnityEngine.UI;

public class UnityUISkillTrainerDetails : MonoBehaviour
{

    public Image PanelSkill;
    public Text LabelPoints;
    public Text LabelName;
    public Text LabelDescription;
    public Image SpriteIcon;

	public Color ColorActive;
	public Color ColorInactive;

	public Color ColorCorrect;
	public Color ColorInvalid;

    public Button ButtonAdd;
    public Button ButtonRemove;

	public UnityUITooltipStatic Tooltip;

	private int points;

	public int PointsMax = 20;
	public int PointsMin = 0;

	private int skillId;

	public int Points
	{
		get { return points; }
	}

	public int SkillId
	{
		get { return skillId; }
	}

	public void SetSkill(int skillId, int points, int min, int max)
	{
		this.skillId = skillId;

        this.PointsMin = min;
        this.PointsMax = max;
        var skill = Skills.Instance.GetById(skillId);
        this.LabelName.text = skill.Name;
		this.LabelDescription.text = skill.ShortDescription;
        this.SpriteIcon.sprite = UnityUISprites.Instance.GetByName(skill.Icon);
        this.points = points;

        if (this.Tooltip != null)
        {
            this.Tooltip.Title = skill.Name;
            // The tooltip text is built from the points passed in, before clamping, and later
            // clicks do not update it.
            this.Tooltip.Description = skill.ShortDescriptionWithReplacements(points, GlobalBalancing.Instance.Balancing.MaxSkillPointsPerSkill);
        }

        Refresh();
    }

    void Refresh()
    {
		// Example: with min 0 and max 5, points of 7 become 5, the label shows "5 / 5" and add is
		// disabled.
		this.points = Mathf.Clamp(points, this.PointsMin, this.PointsMax);

		this.LabelPoints.text = string.Format("{0} / {1}", this.points.ToString(), this.PointsMax);

		this.ButtonRemove.interactable = this.points > this.PointsMin;
        this.ButtonAdd.interactable = this.points < this.PointsMax;

		// Rows with no points use the inactive colour.
		if (points > 0)
		{
            this.PanelSkill.color = this.ColorActive;
		}
		else
		{
            this.PanelSkill.color = this.ColorInactive;
        }
    }

    public void OnAddPoint()
    {
        points++;
        Refresh();
		// The row must sit under a UnityUISkillTrainer for the totals to be rechecked.
		GetComponentInParent<UnityUISkillTrainer>().OnSkillTrainerDetailsPointsChanged();
    }

    public void OnRemovePoint()
    {
        points--;
        Refresh();
		GetComponentInParent<UnityUISkillTrainer>().OnSkillTrainerDetailsPointsChanged();
    }

	public void SetValid(bool isValid)
	{
        this.LabelPoints.color = isValid ? this.ColorCorrect : this.ColorInvalid;
	}
}
