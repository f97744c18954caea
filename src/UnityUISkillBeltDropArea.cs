/*
 * Handles drops onto a skill belt slot or onto the removal area. It works out whether the dragged
 * object is a library entry or a belt icon, then asks the parent UnityUISkillLoadout to add or
 * remove that skill at SlotIndex.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UnityUISkillBeltDropArea : MonoBehaviour, IDropHandler
{
	public int SlotIndex;
	public DirectionType Direction;
	/// <summary>
	/// When false, drops are ignored and the drag icon is not hidden by this handler.
	/// </summary>
	public bool Dropable = true;

	public void OnDrop(PointerEventData data)
    {
		if (Dropable && data.dragging)
		{
			// A drag counts as coming from the belt only when the dragged object itself carries
			// this component. Removal needs this check.
			var isFromSkillBelt = data.pointerDrag.GetComponent<UnityUISkillBeltDropArea>() != null;
			// Library entries are looked for first, so a dragged object inside both a library
			// entry and a belt icon is treated as a library entry.
			var skillLibraryEntry = data.pointerDrag.GetComponentInParent<UnityUISkillLibraryEntry>();
			if (skillLibraryEntry != null)
			{
				var skillLoadout = skillLibraryEntry.GetComponentInParent<UnityUISkillLoadout>();
				if (Direction == DirectionType.ADD_TO_BELT)
				{
					skillLoadout.AddSkillToBelt(skillLibraryEntry.SkillDefinitionId, SlotIndex);
				}
				else if (isFromSkillBelt)
				{
					// A library entry dropped on a removal area is ignored unless it was dragged
					// from the belt.
					skillLoadout.RemoveSkillFromBelt(skillLibraryEntry.SkillDefinitionId, SlotIndex);
				}
			}
			else
			{
				var iconInSkillBelt = data.pointerDrag.GetComponentInParent<UnityUISkillLoadoutSkillInBelt>();
				if (iconInSkillBelt != null)
				{
					var skillLoadout = iconInSkillBelt.GetComponentInParent<UnityUISkillLoadout>();
					if (Direction == DirectionType.ADD_TO_BELT)
					{
						skillLoadout.AddSkillToBelt(iconInSkillBelt.SkillDefinitionId, SlotIndex);
					}
					else if (isFromSkillBelt)
					{
						skillLoadout.RemoveSkillFromBelt(iconInSkillBelt.SkillDefinitionId, SlotIndex);
					}
				}
			}
			// The shared drag icon is hidden after every accepted drop, even when nothing matched
			// and the loadout was not changed.
			UKUnitySingletonManuallyCreated<UnityUIDragArea>.Instance.HideIcon();
		}
	}

    public enum DirectionType
    {
        ADD_TO_BELT,
        REMOVE_FROM_BELT,
    }
}
