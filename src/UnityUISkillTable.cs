/*
 * Fills one skill library row from an Entry. A row shows either an unknown-skill marker, a learn
 * button or the short description, and Tr._ translates the name and description keys before they
 * are shown. The learn and forget callbacks are copied onto the row so its buttons run them.
 */
using TalGameCommon.Data;
using TalGameCommon.Utils;
using UnityEngine.Events;
using UnityEngine;

public class UnityUISkillTable : UnityUITable<UnityUISkillTable.Entry>
{
    /// <summary>
    /// Row data for the table; equality over every field, the two actions included, decides whether
    /// a row needs redrawing.
    /// </summary>
    public struct Entry
	{
		public int SkillDefinitionId;
		public string Icon;			
		public bool Dragable;
		public string Name;
		public string ShortDescription;
		public string Description;
		public string Set;
		public string EnergyCost;
		public string CastTime;
		public string RecastTime;
		public UnityAction ActionLearn;
		public UnityAction Action;
		public int Level;
		public bool CanLearn;
		public bool UnknownSkill;
	}
	
	protected override void SetContent(int idx, Entry entry, GameObject contentEntry)
	{
        var entryUI = contentEntry.GetComponent<UnityUISkillLibraryEntry>();
		var def = GlobalBalancing.Instance.SkillDefinitions.FindById(entry.SkillDefinitionId);
		entryUI.SkillDefinitionId = entry.SkillDefinitionId;
		entryUI.Name.text = Tr._(entry.Name);
		entryUI.Description.text = Tr._(entry.ShortDescription);
		entryUI.Icon.sprite = UnityUISprites.Instance.GetByName(entry.Icon);
		// The overlay covers rows that are unknown or still to be learned.
		entryUI.Overlay.gameObject.SetActive(entry.UnknownSkill || entry.CanLearn);
        entryUI.DragIcon.Dragable = entry.Dragable;
		entryUI.Tooltip.Title = entry.Name;
		entryUI.Tooltip.Description = entry.Description;
		// Forget appears only for a known, already learned skill that allows forgetting and has a
		// forget action.
		entryUI.ForgetButton.gameObject.SetActive(!entry.UnknownSkill && !def.IsImpossibleToForget && entry.Action != null && !entry.CanLearn);
		entryUI.LearnText.text = string.Format("{0} \"{1}\"", Tr._("INGAME_UI.LEARN_ABILITY"), Tr._(entry.Name));
        entryUI.Level.text = string.Format("{0}", entry.Level.ToString());
		entryUI.LevelInfo.SetActive(entry.Level >= 1);

        entryUI.Description.gameObject.SetActive(!entry.UnknownSkill && !entry.CanLearn);
        entryUI.LearnButton.gameObject.SetActive(!entry.UnknownSkill && entry.CanLearn);

        entryUI.UnknownSkill.SetActive(entry.UnknownSkill);

        // Both callbacks are cleared first so a reused row keeps none from its previous entry.
        entryUI.LearnAction = null;
		entryUI.ForgetAction = null;
        if (entry.ActionLearn != null)
		{
			entryUI.LearnAction = entry.ActionLearn;
		}
		if (entry.Action != null)
		{
			entryUI.ForgetAction = entry.Action;
		}
		else
		{
			GameObject command = this.gameObject.FindChildByNameDeep("Command");
			if (command != null)
			{
				command.SetActive(false);
			}
		}
    }

    protected override bool IsContentEntryEqual(Entry a, Entry b)
	{
		return a.Equals(b);
	}
}
