/*
 * Drives a skill loadout panel where the player picks a weapon and armor class, drags known skills
 * into belt slots, learns skills from pattern items, forgets skills, and applies the result to the
 * server. The edited layout lives in a local SkillBarSetup that is seeded from the body's
 * SkillBelt by Reset. SetWeapon/SetArmor then overlay any layout saved for that weapon/armor pair
 * and fill the remaining free slots with known skills. Edits set isDirty, and LateUpdate then
 * rebuilds the belt rows, costs and validity, and starts a coroutine that refreshes the two skill
 * tables. Saved layouts sit in a static StoredSkillBarSetups that is read from general storage on
 * enable and written back on disable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.UI;
using TalGameCommon.Data;
using TalGameCommon.Data.Item;
using TalGameCommon.Data.Skill;
using TalGameCommon.Game.Helpers;
using TalGameCommon.Utils;
using TMPro;

public class UnityUISkillLoadout : UnityUIItemContainer
{
	/// <summary>
	/// One class button group in the inspector. Family selects whether Weapon or Armor is compared
	/// when toggling ClassSelection, and every Texts entry receives that class's "known / max"
	/// skill count.
	/// </summary>
	[Serializable]
	public struct ClassElementType
	{
		public WeaponType Weapon;
		public ArmorType Armor;
		public SkillFamily Family;
		public List<TextMeshProUGUI> Texts;
		public GameObject ClassSelection;
	}

	/// <summary>
	/// Number of slots the local setup is cleared to in Reset. Only the first MaxActiveSkillSlots
	/// of them are copied from the belt.
	/// </summary>
	public int SkillCount = 10;
	public Color ColorNormal = new Color(0.25f, 0.25f, 0.25f, 1f);
	public Color ColorFull = Color.red;
	[Header("Info Text")]
	public TextMeshProUGUI TextInfoGeneral;
	public TextMeshProUGUI TextInfoEquip;
	public TextMeshProUGUI AbilityTrainerTitle;
	public TextMeshProUGUI AbilityTrainerNumber;
	public TextMeshProUGUI AbilityLevelTitle;
	public TextMeshProUGUI AbilityLevelNumber;
	public TextMeshProUGUI AbilityRankTitle;
	public TextMeshProUGUI AbilityRankNumber;
	public TextMeshProUGUI AbilityWeaponTitle;
	public TextMeshProUGUI AbilityWeaponNumber;
	public TextMeshProUGUI AbilityArmorTitle;
	public TextMeshProUGUI AbilityArmorNumber;
	public TextMeshProUGUI AbilitySelectedTitle;
	public TextMeshProUGUI AbilitySelectedNumber;
	public TextMeshProUGUI TextError;
	[Header("Other")]
	public TextMeshProUGUI TotalLearned;
	public Button ButtonApply;
	public GameObject SkillTableTemplate;
	public GameObject WeaponSkillTableRect;
	public GameObject ArmorSkillTableRect;
	/// <summary>
	/// Created in Start from SkillTableTemplate. Weapon-family entries go to this table and
	/// armor-family entries go to the armor table.
	/// </summary>
	private UnityUISkillTable knownWeaponSkillsTable;
	private UnityUISkillTable knownArmorSkillsTable;
	public RectTransform KnownSkillInBeltRect;
	public GameObject KnownSkillInBeltTemplate;
	/// <summary>
	/// Belt row objects built by the last RefreshSkillInBelt. They are destroyed and rebuilt on
	/// each call.
	/// </summary>
	private List<RectTransform> skillsInBelt = new List<RectTransform>();
	/// <summary>
	/// Local, unapplied loadout that the player edits. It reaches the server only through
	/// ClickApply.
	/// </summary>
	private SkillBarSetup skillBarSetup = new SkillBarSetup();
	private SkillBelt skillBelt;
	/// <summary>
	/// Set by any edit, container change or server reply. LateUpdate consumes it once, so bursts of
	/// edits cause a single rebuild.
	/// </summary>
	private bool isDirty;
	public List<ClassElementType> ClassElements;
	/// <summary>
	/// Static, so all panels share one set of saved layouts per weapon/armor pair. OnEnable
	/// replaces it when the storage read completes.
	/// </summary>
	private static StoredSkillBarSetups storedSkillBarSetups = new StoredSkillBarSetups();

	private void Awake()
	{
		// Every item container change marks the panel dirty while it is visible, because learning,
		// forgetting or applying changes pattern items and costs.
		UKMessenger.AddListener<int>("itemContainer.changed", gameObject, OnAnyContainerChanged);
	}

	private void Start()
	{
		_ = UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance.SkillDefinitions.Definitions;
		// Builds both skill tables from the same template, parents them under their rects and
		// resets the local transform so they fill their area.
		GameObject gameObject = Instantiate(SkillTableTemplate);
		gameObject.transform.SetParent(WeaponSkillTableRect.transform);
		gameObject.ResetTransformLocal();
		knownWeaponSkillsTable = gameObject.GetComponentInChildren<UnityUISkillTable>();
		gameObject = Instantiate(SkillTableTemplate);
		gameObject.transform.SetParent(ArmorSkillTableRect.transform);
		gameObject.ResetTransformLocal();
		knownArmorSkillsTable = gameObject.GetComponentInChildren<UnityUISkillTable>();
		// Reset must run before RefreshClassToggle: the toggle reapplies
		// skillBarSetup.Weapon/Armor, and those are only taken from the body inside Reset.
		Reset();
		isDirty = true;
		RefreshClassToggle();
	}

	/// <summary>
	/// Each frame with a body, a belt and an active panel, the learned counts and the limit numbers
	/// are refreshed. The heavier rebuilds run only when isDirty is set.
	/// </summary>
	private void LateUpdate()
	{
		if (UKUnitySingletonManuallyCreated<LocalControlled>.Instance == null ||
		    UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody() == null)
		{
			return;
		}

		Body body = UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody();
		if (body.SkillBelt == null)
		{
			return;
		}

		if (!gameObject.activeInHierarchy)
		{
			return;
		}

		skillBelt = body.SkillBelt;
		RefreshSkillsLearned(skillBelt);
		RefreshSkillInfo(skillBelt);
		if (isDirty)
		{
			isDirty = false;
			// Started by name. Each dirty frame starts a new run, and runs already started keep
			// going alongside it.
			StartCoroutine("UpdateSkillList");
			RefreshSkillInBelt(skillBarSetup, skillBelt);
			RefreshCosts();
			RefreshValidity();
		}
	}

	/// <summary>
	/// Refreshes the belt rows once after 0.1 s, then refreshes the skill tables ten times at 0.2 s
	/// intervals, about two seconds in all, so that data arriving shortly after an edit still
	/// appears.
	/// </summary>
	public IEnumerator UpdateSkillList()
	{
		int count = 0;
		yield return new WaitForSeconds(0.1f);
		if (skillBelt != null && skillBarSetup != null)
		{
			RefreshSkillInBelt(skillBarSetup, skillBelt);
		}

		while (count < 10)
		{
			if (skillBelt != null)
			{
				RefreshSkillList(skillBelt);
			}

			yield return new WaitForSeconds(0.2f);
			count++;
		}
	}

	private void OnAnyContainerChanged(int containerId)
	{
		if (gameObject != null &&
		    gameObject.activeInHierarchy)
		{
			isDirty = true;
		}
	}

	/// <summary>
	/// The storage read is asynchronous. Until its callback runs, the previous static setups stay
	/// in use, and the dirty flag queues a redraw with the translated limit titles.
	/// </summary>
	private void OnEnable()
	{
		UKUnitySingletonManuallyCreated<DataServiceGeneralStorage>.Instance
			.Read<StoredSkillBarSetups>("skillsetups")
			.Done(delegate(StoredSkillBarSetups r)
			{
				storedSkillBarSetups = r;
			});
		isDirty = true;
		UnityUIHelper.SetText(AbilityTrainerTitle, Tr._("INGAME_UI.TRAINER_LIMIT"));
		UnityUIHelper.SetText(AbilityLevelTitle, Tr._("INGAME_UI.CHARACTER_LIMIT"));
		UnityUIHelper.SetText(AbilityRankTitle, Tr._("INGAME_UI.TOTAL_ABILITY_RANKS"));
		UnityUIHelper.SetText(AbilityWeaponTitle, Tr._("INGAME_UI.MAX_WEAPON_ABILITIES"));
		UnityUIHelper.SetText(AbilityArmorTitle, Tr._("INGAME_UI.MAX_ARMOR_ABILITIES"));
		UnityUIHelper.SetText(AbilitySelectedTitle, Tr._("INGAME_UI.TOTAL_SELECTED_ABILITIES"));
	}

	/// <summary>
	/// Persists the saved layouts under the same "skillsetups" key that OnEnable reads. It is
	/// skipped when the storage singleton is gone.
	/// </summary>
	private void OnDisable()
	{
		if (UKUnitySingletonManuallyCreated<DataServiceGeneralStorage>.Instance !=
		    null)
		{
			UKUnitySingletonManuallyCreated<DataServiceGeneralStorage>.Instance.Write(
				"skillsetups", storedSkillBarSetups);
		}
	}

	/// <summary>
	/// Rebuilds the local setup from the live belt. The slots are cleared to SkillCount, and each
	/// of the first MaxActiveSkillSlots belt skills is copied to the same index with its spent
	/// points. The body's equipped armor and weapon types become the selected class.
	/// </summary>
	private void Reset()
	{
		if (UKUnitySingletonManuallyCreated<LocalControlled>.Instance == null ||
		    UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody() == null)
		{
			return;
		}

		Body body = UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody();
		if (body.SkillBelt == null)
		{
			return;
		}

		if (!gameObject.activeInHierarchy)
		{
			return;
		}

		SkillBelt skillBelt = body.SkillBelt;
		skillBarSetup.Clear(SkillCount);
		for (int i = 0; i < skillBelt.Skills.Count; i++)
		{
			if (i < skillBelt.MaxActiveSkillSlots)
			{
				SkillCastStatus skillCastStatus = skillBelt.Skills[i];
				skillBarSetup.SetSlot(i, skillCastStatus.Id, skillCastStatus.SkillPointsSpent);
			}
		}

		skillBarSetup.Armor = body.Armor.Type;
		skillBarSetup.Weapon = body.Weapon.Type;
	}

	/// <summary>
	/// Selects a weapon class by its enum value, re-derives the setup for the new weapon/armor
	/// pair, restores the saved layout and fills any gaps. Only the weapon-family class buttons are
	/// then toggled, so the one matching weaponId is highlighted.
	/// </summary>
	public void SetWeapon(int weaponId)
	{
		skillBarSetup.Weapon = (WeaponType)weaponId;
		skillBarSetup.SetWeaponArmor(skillBarSetup.Weapon, skillBarSetup.Armor, UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance.SkillDefinitions);
		LoadStoredSetupAndFillEmptySlots();
		isDirty = true;
		foreach (ClassElementType item in ClassElements)
		{
			if (item.Family == SkillFamily.WEAPON)
			{
				item.ClassSelection.SetActive((int)item.Weapon == weaponId);
			}
		}
	}

	/// <summary>
	/// Saved ids go back to their saved slot index, but only if the skill is known and not already
	/// placed. Unknown skills are then dropped, and FillEmptySlots tops up the rest. Example: saved
	/// [0, 12, 7] with only skill 12 known puts 12 in slot 1 and skips 0 and 7.
	/// </summary>
	private void LoadStoredSetupAndFillEmptySlots()
	{
		if (UKUnitySingletonManuallyCreated<LocalControlled>.Instance == null ||
		    UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody() == null)
		{
			return;
		}

		Body body = UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody();
		if (body.SkillBelt == null)
		{
			return;
		}

		if (!gameObject.activeInHierarchy)
		{
			return;
		}

		SkillBelt skillBelt = body.SkillBelt;
		List<int> skillDefinitionIdSlots = storedSkillBarSetups.GetSkillDefinitionIdSlots(skillBarSetup.Weapon, skillBarSetup.Armor);
		if (skillDefinitionIdSlots != null && skillDefinitionIdSlots.Count > 0)
		{
			// Caps the copy at the current slot count, so a longer saved list cannot write past
			// the setup.
			int count = Mathf.Min(skillDefinitionIdSlots.Count, skillBarSetup.SlotCount);
			for (int i = 0; i < count; i++)
			{
				int skillId = skillDefinitionIdSlots[i];
				if (skillId > 0)
				{
					int? knownSkillLevel = skillBelt.GetKnownSkillLevel(skillId);
					if (knownSkillLevel.HasValue && !skillBarSetup.HasSkillId(skillId))
					{
						skillBarSetup.SetSlot(i, skillId, knownSkillLevel.Value);
					}
				}
			}
		}

		skillBarSetup.RemoveUnknownSkills(body.SkillBelt);
		FillEmptySlots();
	}

	public void SetArmor(int armorId)
	{
		skillBarSetup.Armor = (ArmorType)armorId;
		skillBarSetup.SetWeaponArmor(skillBarSetup.Weapon, skillBarSetup.Armor, UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance.SkillDefinitions);
		LoadStoredSetupAndFillEmptySlots();
		isDirty = true;
		foreach (ClassElementType item in ClassElements)
		{
			if (item.Family == SkillFamily.ARMOR)
			{
				item.ClassSelection.SetActive((int)item.Armor == armorId);
			}
		}
	}

	/// <summary>
	/// Free capacity is the active slot limit minus the weapon and armor skills already placed.
	/// Weapon skills are filled before armor skills. Example: 6 active slots, 1 weapon and 2 armor
	/// placed, weapon limit 4, gives empty 3 and weaponLeft 3. All three go to weapon skills, and
	/// armor gets none.
	/// </summary>
	private void FillEmptySlots()
	{
		if (UKUnitySingletonManuallyCreated<LocalControlled>.Instance == null ||
		    UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody() == null)
		{
			return;
		}

		Body body = UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody();
		if (body.SkillBelt == null)
		{
			return;
		}

		if (!gameObject.activeInHierarchy)
		{
			return;
		}

		SkillBelt skillBelt = body.SkillBelt;
		SkillDefinitions skillDefs = UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance.SkillDefinitions;
		int maxActiveSkillSlots = skillBelt.MaxActiveSkillSlots;
		int armorCount = skillBarSetup.CountOf(skillBarSetup.Armor, skillDefs);
		int weaponCount = skillBarSetup.CountOf(skillBarSetup.Weapon, skillDefs);
		int empty = maxActiveSkillSlots - armorCount - weaponCount;
		if (empty > 0)
		{
			int weaponLeft = skillBelt.MaxActiveWeaponSkillSlots - weaponCount;
			int armorLeft = skillBelt.MaxActiveArmorSkillSlots - armorCount;
			FillEmptySlotsHelper(ref empty, ref weaponLeft, skillBelt, skillDefs,
				SkillFamily.WEAPON);
			FillEmptySlotsHelper(ref empty, ref armorLeft, skillBelt, skillDefs,
				SkillFamily.ARMOR);
		}
	}

	/// <summary>
	/// Each pass takes the first known skill of the requested family that is not yet in a slot and
	/// puts it in the first slot holding id 0 at its known level. Both counters drop by one.
	/// FirstOrDefault yields 0 when nothing matches, and that ends the loop through left = 0. The
	/// counters are passed by ref so the armor pass sees what the weapon pass used.
	/// </summary>
	private void FillEmptySlotsHelper(ref int empty, ref int left, SkillBelt belt, SkillDefinitions skillDefs, SkillFamily family)
	{
		while (empty > 0 && left > 0)
		{
			int skillDefinitionId = belt.KnownSkillDefIdLevelMap.Keys.FirstOrDefault(delegate(int skillId)
			{
				if (skillDefs == null)
				{
					return false;
				}

				SkillDefinition skillDefinition = skillDefs.FindById(skillId);
				if (skillDefinition == null || skillBarSetup == null ||
				    skillBarSetup.SkillDefinitionIdSlots == null)
				{
					return false;
				}

				return SkillHelpers.IsMatchingFamily(family, skillBarSetup.Weapon, skillBarSetup.Armor,
					skillDefinition) && !skillBarSetup.SkillDefinitionIdSlots.Contains(skillId);
			});
			if (skillDefinitionId > 0)
			{
				int index = skillBarSetup.SkillDefinitionIdSlots.IndexOf(0);
				skillBarSetup.SetSlot(index, skillDefinitionId, belt.GetKnownSkillLevel(skillDefinitionId).Value);
				empty--;
				left--;
			}
			else
			{
				left = 0;
			}
		}
	}

	/// <summary>
	/// Left empty. This panel redraws through isDirty and LateUpdate.
	/// </summary>
	public override void Refresh()
	{
	}

	/// <summary>
	/// Re-runs both setters with the current selection, which reloads the saved layout, fills gaps
	/// and syncs the class button highlights.
	/// </summary>
	private void RefreshClassToggle()
	{
		SetWeapon((int)skillBarSetup.Weapon);
		SetArmor((int)skillBarSetup.Armor);
	}

	/// <summary>
	/// Shows trainer level, per-skill level cap, total ranks, and weapon, armor and combined slot
	/// usage against the belt's limits. The counts come from the unapplied setup, not from the
	/// belt.
	/// </summary>
	private void RefreshSkillInfo(SkillBelt belt)
	{
		int trainerLevelFromTrainer = SkillPointsHelper.GetTrainerLevelFromTrainer(EnumItemsWithDefinitions());
		int weaponCount = skillBarSetup.CountOf(skillBarSetup.Weapon,
			UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance.SkillDefinitions);
		int armorCount = skillBarSetup.CountOf(skillBarSetup.Armor,
			UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance.SkillDefinitions);
		UnityUIHelper.SetTextFormat(AbilityTrainerNumber, "{0}", trainerLevelFromTrainer);
		UnityUIHelper.SetTextFormat(AbilityLevelNumber, "{0}", belt.MaxPerSkillLevels);
		UnityUIHelper.SetTextFormat(AbilityRankNumber, "{0} / {1}", skillBarSetup.TotalSkillPoints(),
			belt.MaxTotalSkillLevels);
		UnityUIHelper.SetTextFormat(AbilityWeaponNumber, "{0} / {1}", weaponCount, belt.MaxActiveWeaponSkillSlots);
		UnityUIHelper.SetTextFormat(AbilityArmorNumber, "{0} / {1}", armorCount, belt.MaxActiveArmorSkillSlots);
		UnityUIHelper.SetTextFormat(AbilitySelectedNumber, "{0} / {1}", weaponCount + armorCount, belt.MaxActiveSkillSlots);
	}

	/// <summary>
	/// Apply is enabled only when the setup passes IsValid for the current trainer level and belt.
	/// A null error message clears the error text.
	/// </summary>
	private void RefreshValidity()
	{
		if (UKUnitySingletonManuallyCreated<LocalControlled>.Instance == null ||
		    UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody() == null)
		{
			return;
		}

		Body body = UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody();
		if (body.SkillBelt == null)
		{
			return;
		}

		if (!gameObject.activeInHierarchy)
		{
			return;
		}

		string error = null;
		int trainerLevelFromTrainer = SkillPointsHelper.GetTrainerLevelFromTrainer(EnumItemsWithDefinitions());
		bool interactable = skillBarSetup.IsValid(ref error, trainerLevelFromTrainer, body.SkillBelt,
			UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance.SkillDefinitions);
		ButtonApply.interactable = interactable;
		TextError.text = error ?? "";
	}

	/// <summary>
	/// Costs are computed for the body's equipped armor and weapon types and keyed by readable item
	/// id. An entry appears only for ids that resolve to an item definition and have a positive
	/// amount, and Enough compares that cost with the count held in this container.
	/// </summary>
	private void RefreshCosts()
	{
		if (UKUnitySingletonManuallyCreated<LocalControlled>.Instance == null ||
		    UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody() == null)
		{
			return;
		}

		Body body = UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody();
		if (body.SkillBelt == null)
		{
			return;
		}

		if (!gameObject.activeInHierarchy)
		{
			return;
		}

		SkillBelt skillBelt = body.SkillBelt;
		SkillDefinitions skillDefinitions = UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance.SkillDefinitions;
		WeaponArmorThings weaponArmorThings = UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance
			.StaticBalancingContainer.WeaponArmorThings;
		Dictionary<string, int> dictionary = skillBarSetup.CalculateCosts(body.Armor.Type,
			body.Weapon.Type, skillBelt, skillDefinitions, weaponArmorThings);
		UnityUICraftingCost component = GetComponent<UnityUICraftingCost>();
		List<UnityUICraftingCost.Entry> list = new List<UnityUICraftingCost.Entry>();
		foreach (KeyValuePair<string, int> item in dictionary)
		{
			ItemDefinition itemDefinition = UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance.ItemDefinitions
				.FindByReadableId(item.Key);
			if (itemDefinition != null && item.Value > 0)
			{
				int itemCountByDefinitionId = GetItemCountByDefinitionId(itemDefinition.Id.ToString());
				bool enough = itemCountByDefinitionId >= item.Value;
				list.Add(new UnityUICraftingCost.Entry
				{
					Icon = itemDefinition.Asset,
					Cost = item.Value,
					Count = itemCountByDefinitionId,
					CostName = itemDefinition.Name,
					Enough = enough,
					TooltipTitle = itemDefinition.Name,
					TooltipDescription = itemDefinition.Description
				});
			}
		}

		if ((bool)component && component.List != null)
		{
			component.List.set = list;
		}
	}

	/// <summary>
	/// Rebuilds one row per setup slot after RefreshSlots syncs it with the belt. Slots at or past
	/// MaxActiveSkillSlots are locked. Example: 10 slots with 6 active locks indices 6 to 9.
	/// Displayed points come from the belt's known level, which is 0 for an empty or unknown skill.
	/// </summary>
	private void RefreshSkillInBelt(SkillBarSetup skillBarSetup, SkillBelt belt)
	{
		foreach (RectTransform item in skillsInBelt)
		{
			Destroy(item.gameObject);
		}

		skillsInBelt.Clear();
		skillBarSetup.RefreshSlots(belt);
		for (int i = 0; i < skillBarSetup.SlotCount; i++)
		{
			GameObject gameObject = Instantiate(KnownSkillInBeltTemplate);
			gameObject.transform.SetParent(KnownSkillInBeltRect.transform);
			UnityUIHelper.ResetTransform(gameObject.transform);
			skillsInBelt.Add(gameObject.GetComponent<RectTransform>());
			UnityUISkillLoadoutSkillInBelt component =
				gameObject.GetComponentInChildren<UnityUISkillLoadoutSkillInBelt>();
			UKTuple<int, int> slotSkillIdSkillPoints = skillBarSetup.GetSlotSkillIdSkillPoints(i);
			int skillPoints = belt.GetKnownSkillLevel(slotSkillIdSkillPoints.a).GetValueOrDefault();
			bool locked = i >= belt.MaxActiveSkillSlots;
			int maxSkillPointsPerSlot = 99;
			int trainerLevelFromTrainer = SkillPointsHelper.GetTrainerLevelFromTrainer(EnumItemsWithDefinitions());
			component.Set(i, slotSkillIdSkillPoints.a, slotSkillIdSkillPoints.b, belt.MaxPerSkillLevels, skillPoints,
				locked, maxSkillPointsPerSlot, trainerLevelFromTrainer);
			SkillDefinition skillDefinition = UKUnitySingletonManuallyCreated<GlobalBalancing>
				.Instance.SkillDefinitions.FindById(slotSkillIdSkillPoints.a);
			gameObject.FindChildByNameDeep("TextTitle").GetComponent<TextMeshProUGUI>().text =
				(skillDefinition != null) ? skillDefinition.Name : "-";
			gameObject.FindChildByNameDeep("Sprite").GetComponent<Image>().sprite = UKUnitySingletonManuallyCreated<UnityUISprites>.Instance.GetByName((skillDefinition != null) ? skillDefinition.Icon : "none");
			// Tells the drop area which slot it stands for, so drops can route back to
			// AddSkillToBelt with that index.
			gameObject.GetComponentInChildren<UnityUISkillBeltDropArea>().SlotIndex = i;
			UnityUITooltipStatic componentInChildren = gameObject.GetComponentInChildren<UnityUITooltipStatic>();
			// Tooltip priority: a filled slot shows the skill text at its current level, then a
			// locked slot shows the unlock hint, and otherwise the empty-slot hint is shown.
			if ((bool)componentInChildren)
			{
				if (skillDefinition != null)
				{
					componentInChildren.Title = skillDefinition.Name;
					componentInChildren.Description = skillDefinition.DescriptionWithReplacements(
						skillPoints, UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance.Balancing
							.MaxSkillPointsPerSkill);
				}
				else if (locked)
				{
					componentInChildren.Title = Tr._("INGAME_UI.LOCKED");
					componentInChildren.Description = Tr._("INGAME_UI.ABILITY_SLOT_UNLOCK");
				}
				else
				{
					componentInChildren.Title = Tr._("INGAME_UI.EMPTY");
					componentInChildren.Description = Tr._("INGAME_UI.CAN_DROP_ABILITY_INTO_SLOT");
				}
			}
		}
	}

	/// <summary>
	/// Lists every visible skill of the selected weapon class in table 0 and of the selected armor
	/// class in table 1. Hidden, global and other-class skills are skipped. Each entry is classed
	/// from the belt's known level and from any pattern item in this container whose Provides
	/// matches the skill's IniFileId.
	/// </summary>
	private void RefreshSkillList(SkillBelt belt)
	{
		int tableIndex = 0;
		List<UnityUISkillTable.Entry>[] entries = new List<UnityUISkillTable.Entry>[2];
		entries[0] = new List<UnityUISkillTable.Entry>();
		entries[1] = new List<UnityUISkillTable.Entry>();
		// Pattern items in this container are what let an unknown skill be learned.
		List<UKTuple<Item, ItemDefinition>> list = (from it in UKUnitySingletonManuallyCreated<ItemContainerManager>.Instance.EnumItemsWithDefinitionsOfContainer(ItemContainerId)
			where it.b.Type == "pattern"
			select it).ToList();
		if (belt.KnownSkillDefIdLevelMap != null)
		{
			SkillDefinition[] definitions = UKUnitySingletonManuallyCreated<Skills>.Instance
				.SkillDefinitions.Definitions;
			for (int i = 0; i < definitions.Length; i++)
			{
				SkillDefinition def = definitions[i];
				string defName;
				int skillId;
				if (def.IsHidden)
				{
					continue;
				}

				if (def.Family == SkillFamily.ARMOR && skillBarSetup.Armor != def.FamilyArmor)
				{
					continue;
				}

				if (def.Family != SkillFamily.WEAPON || skillBarSetup.Weapon == def.FamilyWeapon)
				{
					if (def.Family == SkillFamily.GLOBAL)
					{
						continue;
					}

					skillId = def.Id;
					defName = def.Name;
					string set = "-";
					if (def.Family == SkillFamily.WEAPON)
					{
						set = UnityUIHelper.UppercaseFirst(def.FamilyWeapon.ToString());
						tableIndex = 0;
					}
					else if (def.Family == SkillFamily.ARMOR)
					{
						set = UnityUIHelper.UppercaseFirst(def.FamilyArmor.ToString());
						tableIndex = 1;
					}

					UKTuple<Item, ItemDefinition> pattern = list.FirstOrDefault((UKTuple<Item, ItemDefinition> it) => it.b.Provides == def.IniFileId);
					Item patternItem = pattern.a;
					int? knownSkillLevel = belt.GetKnownSkillLevel(def.Id);
					// Three states: known (draggable), learnable (pattern held but not known), or
					// unknown (neither). Only known skills may be dragged onto the belt.
					bool unknownSkill = !knownSkillLevel.HasValue && patternItem == null;
					bool canLearn = patternItem != null && !knownSkillLevel.HasValue;
					int level = (knownSkillLevel.HasValue ? knownSkillLevel.Value : 0);
					entries[tableIndex].Add(new UnityUISkillTable.Entry
					{
						SkillDefinitionId = def.Id,
						Icon = def.Icon,
						Dragable = !unknownSkill && !canLearn,
						Name = def.Name,
						ShortDescription = def.ShortDescription,
						Description = def.DescriptionWithReplacements(level, UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance.Balancing.MaxSkillPointsPerSkill),
						Set = set,
						EnergyCost = def.EnergyCost.ToRangeString(),
						CastTime = def.CastTime.ToRangeString(),
						RecastTime = def.Cooldown.ToRangeString(),
						ActionLearn = delegate
						{
							if (patternItem != null)
							{
								PrilaRia.InGameState.Instance.SendItemContextCommand(UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance, patternItem.Id, ItemContainerId, "learn");
							}
						},
						Action = delegate
						{
							UKUnitySingletonManuallyCreated<UnityUIPopupYesNo>.Instance.Open("forget",
								string.Format(Tr._("INGAME_UI.FORGET_SKILL"), Tr._(defName)),
								string.Format(Tr._("INGAME_UI.FORGET_SKILL_QUESTION"), Tr._(defName)),
								Tr._("INGAME_UI.YES_FORGET_SKILL"), Tr._("INGAME_UI.NO"), delegate
								{
									PrilaRia.InGameState.Instance
										.DeferredSendForgetSkill(
											UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance, skillId,
											ItemContainerId)
										.Done(delegate(OperationResponse response)
										{
											isDirty = true;
										})
										.Fail(delegate(OperationResponse response)
										{
											UKMessenger.Broadcast("popup.show",
												response.DebugMessage);
										});
								});
						},
						Level = level,
						CanLearn = canLearn,
						UnknownSkill = unknownSkill
					});
				}
			}

			if ((bool)knownWeaponSkillsTable && knownWeaponSkillsTable.List != null)
			{
				// Two orderby clauses chain, so the later key is primary and the earlier key
				// breaks ties, with false before true. Known skills come first, then learnable
				// ones, then unknown ones.
				entries[0] = (from it in entries[0]
					orderby it.CanLearn
					orderby it.UnknownSkill
					select it).ToList();
				knownWeaponSkillsTable.List.set = entries[0];
			}

			if ((bool)knownArmorSkillsTable && knownArmorSkillsTable.List != null)
			{
				entries[1] = (from it in entries[1]
					orderby it.CanLearn
					orderby it.UnknownSkill
					select it).ToList();
				knownArmorSkillsTable.List.set = entries[1];
			}
		}
	}

	/// <summary>
	/// Returns (known, total visible definitions) for the given weapon or armor family. Any other
	/// family returns (0, 0).
	/// </summary>
	private UKTuple<int, int> GetKnownSkillsAndMaxOf(SkillBelt belt, WeaponType weapon, ArmorType armor,
		SkillFamily family)
	{
		SkillDefinition[] definitions =
			UKUnitySingletonManuallyCreated<Skills>.Instance.SkillDefinitions.Definitions;
		int known = 0;
		int max = 0;
		if (family == SkillFamily.WEAPON)
		{
			known = belt.CountKnownSkillsOfWeaponFamily(weapon, definitions);
			max = definitions.Count((SkillDefinition it) =>
				it.Family == SkillFamily.WEAPON && it.FamilyWeapon == weapon && !it.IsHidden);
		}

		if (family == SkillFamily.ARMOR)
		{
			known = belt.CountKnownSkillsOfArmorFamily(armor, definitions);
			max = definitions.Count((SkillDefinition it) =>
				it.Family == SkillFamily.ARMOR && it.FamilyArmor == armor && !it.IsHidden);
		}

		return new UKTuple<int, int>(known, max);
	}

	/// <summary>
	/// Writes "known / max" per class element and the overall known count against the belt's
	/// maximum, using the translated format string.
	/// </summary>
	private void RefreshSkillsLearned(SkillBelt belt)
	{
		if (ClassElements != null)
		{
			foreach (ClassElementType classElement in ClassElements)
			{
				UKTuple<int, int> knownSkillsAndMaxOf = GetKnownSkillsAndMaxOf(belt, classElement.Weapon,
					classElement.Armor, classElement.Family);
				if (classElement.Texts != null)
				{
					foreach (TextMeshProUGUI text in classElement.Texts)
					{
						UnityUIHelper.SetTextFormat(text, "{0} / {1}", knownSkillsAndMaxOf.a, knownSkillsAndMaxOf.b);
					}
				}
			}
		}

		if ((bool)TotalLearned)
		{
			UnityUIHelper.SetTextFormat(TotalLearned, Tr._("INGAME_UI.TOTAL_ABILITIES_LEARNED"), belt.NumberOfKnownSkills,
				belt.MaxNumberOfKnownSkills);
		}
	}

	/// <summary>
	/// Saves the layout locally before sending, so it survives even if the server rejects it. Both
	/// outcomes mark the panel dirty so it redraws from the latest belt data.
	/// </summary>
	public void ClickApply()
	{
		int id = ItemContainerId;
		StoreSetup();
		PrilaRia.InGameState.Instance
			.DeferredSendSetSkillBarSetup(UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance,
				skillBarSetup, id)
			.Done(delegate
			{
				isDirty = true;
			})
			.Fail(delegate(OperationResponse response)
			{
				UKMessenger.Broadcast("popup.show", response.DebugMessage);
				isDirty = true;
			});
	}

	/// <summary>
	/// Order matters: the belt-derived setup is stored first, so the layout that RefreshClassToggle
	/// reloads is this reset one and not an older saved layout.
	/// </summary>
	public void ClickReset()
	{
		Reset();
		StoreSetup();
		RefreshClassToggle();
		isDirty = true;
	}

	/// <summary>
	/// Only changes the local setup. Nothing is saved or sent until Apply.
	/// </summary>
	public void SetSkillPointsInSlot(int slot, int skillPoints)
	{
		skillBarSetup.SetSkillPointsInSlot(slot, skillPoints);
		isDirty = true;
	}

	public override void CloseContainer()
	{
		UnityUIWindow componentInParent = GetComponentInParent<UnityUIWindow>();
		if ((bool)componentInParent)
		{
			componentInParent.Close();
		}
	}

	/// <summary>
	/// Ignores drops of the skill already in the target slot and drops of skills the belt does not
	/// know. If the skill sits in another slot, the two slots swap contents. Example: A in slot 2
	/// and B dropped from slot 5 gives B in slot 2 and A in slot 5. Otherwise the skill is placed
	/// at its known level.
	/// </summary>
	public void AddSkillToBelt(int skillDefinitionId, int slotIndex)
	{
		if (UKUnitySingletonManuallyCreated<LocalControlled>.Instance == null ||
		    UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody() == null)
		{
			return;
		}

		Body body = UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody();
		if (body.SkillBelt == null)
		{
			return;
		}

		if (!gameObject.activeInHierarchy)
		{
			return;
		}

		SkillBelt skillBelt = body.SkillBelt;
		UKTuple<int, int> slotSkillIdSkillPoints = skillBarSetup.GetSlotSkillIdSkillPoints(slotIndex);
		if (slotSkillIdSkillPoints.a > 0 && slotSkillIdSkillPoints.a == skillDefinitionId)
		{
			return;
		}

		if (!skillBelt.KnownSkillDefIdLevelMap.ContainsKey(skillDefinitionId))
		{
			return;
		}

		int? existingSlot = skillBarSetup.FindSlotOfSkillDefinitionId(skillDefinitionId);
		if (existingSlot.HasValue)
		{
			UKTuple<int, int> existingSkillIdSkillPoints = skillBarSetup.GetSlotSkillIdSkillPoints(existingSlot.Value);
			skillBarSetup.SetSlot(slotIndex, existingSkillIdSkillPoints.a, existingSkillIdSkillPoints.b);
			skillBarSetup.SetSlot(existingSlot.Value, slotSkillIdSkillPoints.a, slotSkillIdSkillPoints.b);
		}
		else
		{
			skillBarSetup.RemoveSkillDefId(skillDefinitionId);
			int? knownSkillLevel = skillBelt.GetKnownSkillLevel(skillDefinitionId);
			skillBarSetup.SetSlot(slotIndex, skillDefinitionId,
				knownSkillLevel.HasValue ? knownSkillLevel.Value : 0);
		}

		StoreSetup();
		isDirty = true;
	}

	/// <summary>
	/// Clears the first slot holding the given id, then saves the layout whether or not a slot
	/// matched.
	/// </summary>
	public void RemoveSkillFromBelt(int skillDefinitionId, int slotIndex)
	{
		for (int i = 0; i < skillBarSetup.SlotCount; i++)
		{
			if (skillBarSetup.GetSlotSkillIdSkillPoints(i).a == skillDefinitionId)
			{
				skillBarSetup.ClearSlot(i);
				isDirty = true;
				break;
			}
		}

		StoreSetup();
	}

	/// <summary>
	/// Records the current slot ids under the selected weapon/armor pair in the shared static
	/// store. OnDisable persists the store.
	/// </summary>
	private void StoreSetup()
	{
		if (storedSkillBarSetups != null && skillBarSetup != null)
		{
			storedSkillBarSetups.SetSkillDefinitionIdSlots(skillBarSetup.Weapon, skillBarSetup.Armor,
				skillBarSetup.SkillDefinitionIdSlots);
		}
	}
}
