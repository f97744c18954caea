/*
 * Holds one slot's skill number and id. Clear marks the slot empty with id -1 and the empty
 * sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityUISkillIconSlot : MonoBehaviour
{
	public int SkillNr;
	public int SkillId;

	public UnityUISkills Skills;
	public Image Sprite;
	public UnityUITooltipStatic Tooltip;
	public string EmptySpriteName;

	public void Clear()
	{
		SkillId = -1;
		Sprite.sprite = UKUnitySingletonManuallyCreated<UnityUISprites>.Instance.GetByName(EmptySpriteName);
	}
}
