using TalGameCommon.Data;
using PrilaRia;
using TMPro;
using TalGameCommon.Utils;
using log4net;
using UnityEngine;
using UnityEngine.UI;
using TalGameCommon.Game.Helpers;

/// <summary>
/// One belt slot of the skill loadout; holds desired and actual points and mirrors every change
/// back to the parent loadout.
/// </summary>
public class UnityUISkillLoadoutSkillInBelt : MonoBehaviour
{
	public int SkillDefinitionId;							// the ID of the skill
	public int SkillPoints;									// the desired skill points
	public int SkillPointsCurrent;							// the actual skill points
	public int SkillPointsMin;								// minimum skill points; if less, there is no skill in slot
	public int SkillPointsMax;							    // maximum skill points
    public bool SkillSlotLocked;                            // true, if the skill Slot is lcoked
    public int SkillLockLevel;                              // the level of skill loadout locking
    public int SkillTrainerLevel;                           // the level of the skill trainer

	public TextMeshProUGUI TextDescription;			        // the detailed description
	public TextMeshProUGUI TextTitle;					    // the skill's title

	public GameObject SkillLevel;					        // displayed when the skill has at least 1 point
    
	public Image ImageSkill;						        // shows the skill's icon
	public Button ButtonAdd;						        // button to activate skill point selection
	public Button ButtonSub;						        // button to decrease skill point selection
	public UnityUIDragable Drag;					        // the drag object to be dragged out
	public UnityUISkillBeltDropArea DropArea;               // the drop area where other skills can be dropped
	public int Slot;									    // the skill equipment slot; 0 for special slot

    // adds a skill point to this belt skill
    public void Up()
    {
		SkillPoints++;
        // Clamping after the increment keeps the value inside the min/max range even if it already
        // sat outside it, e.g. max 5 and points 7 becomes 5, not 8.
        SkillPoints = Mathf.Clamp(SkillPoints, SkillPointsMin, SkillPointsMax);
		// The parent loadout must get the new value before Refresh redraws, so the loadout and the
		// display never disagree.
		SetSkillPointsInLoadout();
        Refresh();
    }
	
    // removes a skill point from this belt skill
	public void Down()
	{
		SkillPoints--;
        SkillPoints = Mathf.Clamp(SkillPoints, SkillPointsMin, SkillPointsMax);
        SetSkillPointsInLoadout();

        Refresh();
    }

    // sets the desired skill points in the Loadout
    void SetSkillPointsInLoadout()
    {
        // Needs a UnityUISkillLoadout among the parents; without one this throws on the next line.
        UnityUISkillLoadout loadout = GetComponentInParent<UnityUISkillLoadout>();
        loadout.SetSkillPointsInSlot(Slot, SkillPoints);
    }

    // called once the game starts
    void Start()
    {
        Refresh();
    }

    // sets the skill points, skill definition, maximum skill points, locking specifications and the skill slot for this belt skill
    public void Set(int slot, int skillDefId, int skillPoints, int skillPointsMax, int currentSkillPoints, bool locked, int lockLevel, int trainerLevel)
	{
		Slot 				= slot;
        // SkillPointsMin is not set here and keeps its inspector value.
        SkillPoints         = skillPoints;
        SkillPointsCurrent  = currentSkillPoints;
        SkillDefinitionId   = skillDefId;
        SkillPointsMax      = skillPointsMax;
        this.SkillSlotLocked      = locked;
        SkillLockLevel      = lockLevel;
        SkillTrainerLevel   = trainerLevel;

        Refresh();
    }

    // refreshes the skill display
    void Refresh()
	{
        // Balancing data may not be loaded yet when Start runs; Set calls Refresh again once data
        // is present.
        if (GlobalBalancing.Instance == null ||
            GlobalBalancing.Instance.SkillDefinitions == null)
        {
            return;
        }

        SkillDefinition definition = GlobalBalancing.Instance.SkillDefinitions.FindById(SkillDefinitionId);

		string key_name = GetKeyNameBySkillSlotID(Slot);
        
 		// The title shows the hotkey of the slot, not the skill name.
 		TextTitle.text = string.Format("{0}", key_name);

        // the skill slot is locked
        if (SkillSlotLocked == true)
        {
            UnityUIHelper.SetTextFormat(TextDescription, "INGAME_UI.SKILL_SLOT_LOCKED_AT_LEVEL {0}", SkillLockLevel);
            SkillLevel.SetActive(true);

            ImageSkill.sprite = UnityUISprites.Instance.GetByName("icon-skill-locked");
            ButtonAdd.interactable = false;
            ButtonSub.interactable = false;

            Drag.Dragable = false;
            // A locked slot accepts no drops and gives none, so skills cannot be moved into or out
            // of it.
            DropArea.Dropable = false;
        }
        else
        {
            // no skill definition. then display no skill in the skill box
            if (definition == null)
            {
                SkillLevel.SetActive(false);

                ImageSkill.sprite = UnityUISprites.Instance.GetByName("icon-skill-none");
                ButtonAdd.interactable = false;
                ButtonSub.interactable = false;
                Drag.Dragable = false;
                // An empty slot still accepts drops so a skill can be placed into it.
                DropArea.Dropable = true;
            }
            else
            {                
                // The level is also shown at zero points when the desired value differs from the
                // actual one, so a pending removal stays visible.
                if (SkillPoints >= 1 || SkillPoints != SkillPointsCurrent)
				{
					UnityUIHelper.SetTextFormat(TextDescription, "{0}", SkillPoints);
					SkillLevel.SetActive(true);
                }
                else
                {
					SkillLevel.SetActive(false);
				}

                // set the skill icon
                ImageSkill.sprite = UnityUISprites.Instance.GetByName(definition.Icon);

                // the skill cannot be increased when the maximum is reached
                if (SkillPoints < SkillPointsMax && SkillPoints < SkillTrainerLevel)
                {
                    ButtonAdd.interactable = true;
                }
                else
                {
                    ButtonAdd.interactable = false;
                }

                // the skill cannot be decreased when the minimum skill points are reached
                if (SkillPoints > SkillPointsMin)
                {
                    ButtonSub.interactable = true;
                }
                else
                {
                    ButtonSub.interactable = false;
                }

                // set the drag
                Drag.DragSpriteName = definition.Icon;
                Drag.Dragable = true;

                // set the drop
                DropArea.Dropable = true;
            }
        }
    }

    /// <summary>
    /// Maps slot 0 to the special slot key and slots 1 to 9 to number keys; any other slot shows
    /// "-".
    /// </summary>
    public string GetKeyNameBySkillSlotID(int slot)
    {
        if (slot == 0)
            return InputManager.Instance.ButtonToString(InputManager.Button.SKILL_NUMBER_0_OR_ACK_CASTING);

        if (slot == 1)
            return InputManager.Instance.ButtonToString(InputManager.Button.SKILL_NUMBER_1);

        if (slot == 2)
            return InputManager.Instance.ButtonToString(InputManager.Button.SKILL_NUMBER_2);

        if (slot == 3)
            return InputManager.Instance.ButtonToString(InputManager.Button.SKILL_NUMBER_3);

        if (slot == 4)
            return InputManager.Instance.ButtonToString(InputManager.Button.SKILL_NUMBER_4);

        if (slot == 5)
            return InputManager.Instance.ButtonToString(InputManager.Button.SKILL_NUMBER_5);

        if (slot == 6)
            return InputManager.Instance.ButtonToString(InputManager.Button.SKILL_NUMBER_6);

        if (slot == 7)
            return InputManager.Instance.ButtonToString(InputManager.Button.SKILL_NUMBER_7);

        if (slot == 8)
            return InputManager.Instance.ButtonToString(InputManager.Button.SKILL_NUMBER_8);

        if (slot == 9)
            return InputManager.Instance.ButtonToString(InputManager.Button.SKILL_NUMBER_9);

        return "-";
    }
}
