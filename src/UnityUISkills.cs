/*
 * Builds one detail row per skill definition under PanelSkillDetails and refreshes the shortcut
 * labels of every UnityUISkillTrainerButton beneath it.
 */
using System.Collections.Generic;
using TalGameCommon.Data;
using UnityEngine;

public class UnityUISkills : MonoBehaviour
{
    public RectTransform PanelSkillDetails;
    public GameObject SkillDetailsTemplate;

	private List<UnityUISkillDetails> details = new List<UnityUISkillDetails>();

	private UnityUISkillTrainerButton[] skillButtons;

    void Start()
    {
		RefreshHotkeys();
    }

	public void SetSkillDefinitions(IEnumerable<SkillDefinition> defs)
	{
		while (details.Count > 0)
		{
			GameObject.Destroy(details[0].gameObject);
			details.RemoveAt(0);
		}
		foreach (SkillDefinition def in defs)
		{
            // Definitions with an Id of 0 or below get no row.
            if (def.Id > 0)
            {
                var obj = GameObject.Instantiate(SkillDetailsTemplate);
                obj.transform.SetParent(PanelSkillDetails.transform);
                // Parenting keeps the world scale, so the local scale is reset to one.
                obj.transform.localScale = Vector2.one;
                var ctrl = obj.GetComponent<UnityUISkillDetails>();
                ctrl.SetSkill(def);
                details.Add(ctrl);
            }
		}
	}

	public void RefreshHotkeys()
	{
		// Buttons are looked up again on each call, so buttons added later are included.
		skillButtons = GetComponentsInChildren<UnityUISkillTrainerButton>();
		foreach (var button in skillButtons)
		{
			button.RefreshShortcut();
		}
	}
}
