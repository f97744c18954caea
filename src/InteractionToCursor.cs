/*
 * Each frame turns the entity under the raycast into a cursor name and a selection highlight. The
 * interaction type comes from InteractionManager and its cursor from InteractionDb; a highlight
 * object instantiated in Awake is shown as Selection or Use, or hidden. The cursor name, null when
 * nothing interactable is hovered, goes to SetMouseCursorPrio, whose override is switched off
 * while UI or feedback input is enabled.
 */
using UnityEngine;
using TalGameCommon.Data;

[RequireComponent(typeof(RaycastToEntity))]
public class InteractionToCursor : MonoBehaviour
{
	public InteractionDb InteractionDb;
	public GameObject Selector;
	private RaycastToEntity raycastToEntity;
	private GameObject selector;
	private ObjectSelection objectSelector;

	void Awake()
		
	{
		this.raycastToEntity = GetComponent<RaycastToEntity>();

		if(this.Selector != null)
		{
			this.selector = GameObject.Instantiate(this.Selector);
			this.selector.transform.SetParent(this.transform.parent);
			// The copy becomes a sibling of this object, is parked below the origin and stays
			// hidden until an entity is hovered.
			this.selector.transform.position = new Vector3(0, -10, 0);
			this.objectSelector = this.selector.GetComponent<ObjectSelection>();

			this.objectSelector.Hide();
		}
	}

	void Update()
	{
		// Without a Selector prefab nothing is done, not even the cursor update.
		if(this.raycastToEntity == null || this.selector == null || this.objectSelector == null)
		{
			return;
		}

		string cursor = null;

		if(this.raycastToEntity.CurrentEntityInfo != null)
		{
			InteractionType interaction = InteractionType.None;

			if(UKUnitySingletonManuallyCreated<InteractionManager>.Instance != null)
			{
				// Asking every frame also keeps InteractionManager re-requesting this entity.
				interaction = UKUnitySingletonManuallyCreated<InteractionManager>.Instance.GetInteraction(this.raycastToEntity.CurrentEntityInfo.EntityId);
			}

			if(interaction != InteractionType.None)
			{
				cursor = this.InteractionDb.FindEntry(interaction).Cursor;

				// Selection, InstaSelection, Dialog, Trade, Loot, Open, Vendor and Craft share the
				// Selection highlight; Use has its own; other types show only the cursor.
				if(interaction == InteractionType.Selection || interaction == InteractionType.InstaSelection
					|| interaction == InteractionType.Dialog || interaction == InteractionType.Trade
					|| interaction == InteractionType.Loot || interaction == InteractionType.Open
					|| interaction == InteractionType.Vendor || interaction == InteractionType.Craft)
				{
					if(this.objectSelector != null)
					{
						this.objectSelector.Show(this.raycastToEntity.CurrentEntityInfo, SelectionType.Selection);
					}
				}
				else if(interaction == InteractionType.Use)
				{
					if(this.objectSelector != null)
					{
						this.objectSelector.Show(this.raycastToEntity.CurrentEntityInfo, SelectionType.Use);
					}
				}
				else
				{
					if(this.objectSelector != null)
					{
						this.objectSelector.Hide();
					}
				}
			}
			else
			{
				if(this.objectSelector != null)
				{
					this.objectSelector.Hide();
				}
			}
		}
		else
		{
			if(this.objectSelector != null)
			{
				this.objectSelector.Hide();
			}
		}

		if(UKUnitySingletonManuallyCreated<SetMouseCursorPrio>.Instance != null)
		{
			if(UKUnitySingletonManuallyCreated<InputMode>.Instance != null && (UKUnitySingletonManuallyCreated<InputMode>.Instance.IsUiEnabled == true || UKUnitySingletonManuallyCreated<InputMode>.Instance.IsFeedbackEnabled == true))
			{
				UKUnitySingletonManuallyCreated<SetMouseCursorPrio>.Instance.SetOverrideMode(false);
			}
			else
			{
				UKUnitySingletonManuallyCreated<SetMouseCursorPrio>.Instance.SetOverrideMode(true);
			}

			// Set every frame, passing null when nothing interactable is hovered.
			UKUnitySingletonManuallyCreated<SetMouseCursorPrio>.Instance.SetOverrideCursor(cursor);
		}
	}
}
