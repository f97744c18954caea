/*
 * Drives the shared tooltip for one item slot. On pointer enter, it claims the tooltip singleton's
 * Target and skips the rebuild when that target was shown last. It then resolves the item's
 * definition, which may be redirected to another item's tooltip and a skill's description, and
 * fills the title. Next it clones the Content prefab registered for the definition's Type, or
 * Default, and hands it the item and definition through an added UnityUIItemTooltipItem. Pointer
 * down and pointer exit hide the tooltip and clear Target and LastTarget, so the next enter
 * rebuilds it.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using PrilaRia;
using UnityEngine.EventSystems;
using TalGameCommon.Data;
using TalGameCommon.Data.Item;
using TalGameCommon.Utils;

public class UnityUIItemTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler {

	[Header("Title")]
	public string TitleCenterPrefix = "";
	public string TitleCenterSuffix = "";
	public string TitleRightPrefix = "";
	public string TitleRightSuffix = "";
	[System.Serializable]
	public struct ContentType {
		public string Type;
		public GameObject Content;
	};
	[Header("Content")]
	public ContentType[] Content;
	public GameObject Default;
	
	/// <summary>
	/// Built from Content in Start; Dictionary.Add throws on a duplicate Type.
	/// </summary>
	private Dictionary<string, GameObject> contentList = new Dictionary<string, GameObject>();
	
	private Transform item;
	private UnityUITooltipArea tooltipArea;
	private UnityUITooltip tooltip;
	private bool isTooltipVisible = false;
	
	
	void Start() {
		tooltipArea = UKUnitySingletonManuallyCreated<UnityUITooltipArea>.Instance;
		tooltip = tooltipArea.Tooltip;
		
		item = transform;

		foreach (var type in Content) {
			contentList.Add (type.Type, type.Content);
		}
	}

    /// <summary>
    /// Returns the level the main controlled body knows for the skill, or 0 when the manager, body,
    /// skill belt or known level is missing; this feeds the skill description replacements.
    /// </summary>
    private int TryToGetSkillPointsSpent(SkillDefinition skillDef) {
        if (LocalControlledManager.Instance == null) {
            return 0;
        }
        
        var mainControlled = LocalControlledManager.Instance.GetMainControlledLastReceivedBody();

        if (mainControlled == null) {
            return 0;
        }

        if (mainControlled.SkillBelt == null) {
            return 0;
        }

        return mainControlled.SkillBelt.GetKnownSkillLevel(skillDef.Id) ?? 0;
    }

    public void OnPointerEnter(PointerEventData pointer) {
		if (isTooltipVisible) {
			return; // don't jump between items below and above that share the same border
		}

		if (item != null) {
			tooltip.Target = item;
			
			// don't show tooltip if we hit the same item again
			if (tooltip.Target == tooltip.LastTarget) {
				return;
			}
			tooltip.LastTarget = tooltip.Target;
			
			// Set before the null-item check, so even an empty slot ignores further enters until
			// pointer down or exit clears the flag.
			isTooltipVisible = true;
			
			UnityUIItem ui = item.GetComponentInParent<UnityUIItem>();
			if (ui == null || ui.Item == null) {
				return;
			}
			
			Item data = ui.Item;
			ItemDefinition def = Items.Instance != null ? Items.Instance.GetDefinitionById(data.DefinitionId) : null;
			
			if (def != null) {
				if (!string.IsNullOrEmpty(def.UseTooltipFromItem)) {
					// Switches to another definition for the tooltip; if that lookup fails, def
					// becomes the "no item" definition.
					def = Items.Instance.GetDefinitionByIniFileId(def.UseTooltipFromItem);
				}
				
				if (!string.IsNullOrEmpty(def.UseTooltipDescriptionFromSkill)) {
					SkillDefinition skill = UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance.SkillDefinitions.FindByReadableId(def.UseTooltipDescriptionFromSkill);
					Balancing balancing = UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance.Balancing;

                    // The replaced description is stored on def, which is passed below to the
                    // cloned content that displays it.
                    def.Description = skill.DescriptionWithReplacements(TryToGetSkillPointsSpent(skill), balancing.MaxSkillPointsPerSkill);
                }
			}
			
			// content
			string contentTitle = "unknown";
			string contentSubTitle = "";
			string contentInfo = "";
			
			// Without a definition, the title stays "unknown" and no content is cleared or added.
			if (def != null && data != null) {
				contentTitle = def.Name;
				// The prefix comes first and the suffix last: name "Blade" with prefix "[" and
				// suffix "]" gives "[Blade]".
				contentSubTitle = string.IsNullOrEmpty(data.NameItem) ? "" : string.Format ("{1}{0}{2}", data.NameItem, TitleCenterPrefix, TitleCenterSuffix);
				contentInfo = string.IsNullOrEmpty(data.NameCreator) ? "" : string.Format ("{1}{0}{2}", data.NameCreator, TitleRightPrefix, TitleRightSuffix);
				
                tooltip.ClearContent();

				GameObject content;
				if (contentList.TryGetValue(def.Type, out content)) {
					Transform clone = tooltip.AddContent(content);

					// pass itemData and itemDef
					if (clone != null && clone.gameObject != null) {
						var cf = clone.gameObject.AddComponent<UnityUIItemTooltipItem>();
						cf.ItemData = data;
						cf.ItemDef = def;
					}
				} else {
					Transform clone = tooltip.AddContent(Default);

					// pass itemData and itemDef
					if (clone != null && clone.gameObject != null) {
						var cf = clone.gameObject.AddComponent<UnityUIItemTooltipItem>();
						cf.ItemData = data;
						cf.ItemDef = def;
					}
				}
			}
			
			tooltip.SetTitle(contentTitle, contentSubTitle, contentInfo);
			tooltip.AlignTop = true;
			tooltip.ShowAt(pointer.position);
		} else {
			tooltip.LastTarget = null;
		}
	}
	
	/// <summary>
	/// Pressing resets the shared Target and LastTarget, so the next enter on any slot rebuilds the
	/// tooltip.
	/// </summary>
	public void OnPointerDown(PointerEventData pointer) {
		isTooltipVisible = false;
		tooltip.Hide();
		
		tooltip.Target = null;
		tooltip.LastTarget = null;
	}
	
	public void OnPointerExit(PointerEventData pointer) {
		if (tooltip.Target == null) {
			return;
		}
		
		Vector3 mousePos = Input.mousePosition;
		mousePos.y = Screen.height - mousePos.y;
		
		isTooltipVisible = false;
		tooltip.Hide();
		
		tooltip.Target = null;
		tooltip.LastTarget = null;
	}
}
