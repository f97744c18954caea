/*
 * Lists stat differences for a crafted weapon or armor item inside the tooltip. OnRestart reads
 * the item and definition from the sibling UnityUIItemTooltipItem and looks up the recipe the item
 * was crafted with. Only when that recipe exists does it fetch the base stats for the definition's
 * weapon or armor. AddStatsPart then compares each item stat with that base and instantiates an
 * EquipStatus row under this object for each difference it shows.
 */
using UnityEngine;
using UnityEngine.UI;
using PrilaRia;
using TalGameCommon.Data;
using TalGameCommon.Data.Item;
using TalGameCommon.Utils;

public class UnityUIItemTooltipEquip : MonoBehaviour {

	public GameObject EquipStatus;
	
	[Header("Colors")]
	public Color ColorEqual = new Color(255.0f, 255.0f, 255.0f, 255.0f);
	public Color ColorNegative = new Color(255.0f, 0.0f, 0.0f, 255.0f);
	public Color ColorPositive = new Color(0.0f, 255.0f, 0.0f, 255.0f);

	ItemDefinition ItemDef;
	Item ItemData;

	void Start() {
		OnRestart();
	}

	void OnRestart() {
		ItemData = GetComponent<UnityUIItemTooltipItem>().ItemData;
		ItemDef = GetComponent<UnityUIItemTooltipItem>().ItemDef;
		
        var recipe = UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance.ItemRecipes.FindById(ItemData.CraftedWithRecipeId);

		var balancing = UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance.Balancing;
		
		// Items without a crafting recipe, and definitions that are neither weapon nor armor, get
		// no rows.
		if (recipe != null) {
			CharacterStatsChanges stats = null;
			
			if (ItemDef.IsEquipmentWeapon) {
                stats = UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance.EmptyCharacterStats.FindByWeapon(ItemDef.EquipmentWeapon);
            } else if (ItemDef.IsEquipmentArmor) {
                stats = UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance.EmptyCharacterStats.FindByArmor(ItemDef.EquipmentArmor);
			}
			
			if (stats != null) {
				AddStatsPart ("Health", stats.HealthMax, ItemData.StatsHpChange, 1.0f, "", "health_max", false);
				AddStatsPart ("Energy", stats.EnergyMax, ItemData.StatsEnergyChange, 1.0f, "", "energy_max", false);
				AddStatsPart ("Determination", stats.Determination, ItemData.StatsDeterminationChange, 1000f, "", "determination", false);
				// Speed rows include a balancing factor: with factor 1.5, a difference of 0.2
				// becomes round(0.2 * 150) = 30.
				AddStatsPart ("Run Speed", stats.RunSpeedRel, ItemData.StatsSpeedChange, 100f * balancing.RunSpeedFactor, "", "run_speed",false);
				AddStatsPart ("Ability Speed", stats.CastSpeed, ItemData.StatsChangeCastSpeed, 100f * balancing.AbilitySpeedFactor, "", "cast_speed",false);
				AddStatsPart ("Cooldown Speed", stats.RefreshSpeed, ItemData.StatsChangeRefreshSpeed, 100f * balancing.CooldownSpeedFactor, "", "refresh_speed",false);
				AddStatsPart ("Physical Resistance", stats.PhysicalResistance, ItemData.StatsChangePhysicalResistance, 1000f, "", "physical_resistance",false);
				AddStatsPart ("Mental Resistance", stats.MentalResistance, ItemData.StatsChangeMentalResistance, 1000f, "", "mental_resistance",false);
			}
		}
	}
	
	private float CalculateZeroValue ( ItemRecipe recipe, string valueKey ) {
		if (recipe == null) {
			return 0.0f;
		}
		return NumberDictionaryUtils.Get (recipe.CalculateValues(null), valueKey, 0.0f);
	}
	
	private void AddStatsPart( string label, float itemDefValue, float itemValue, float multiplier, string suffix, string valueKey, bool alwaysShow ) {
		
		// The difference to the base value is scaled for display and rounded: base 0.1, item 0.125
		// and multiplier 1000 give 25, shown as "+" and "25" in ColorPositive.
		float val = Mathf.Round((itemValue - itemDefValue) * multiplier);
		// Every call here passes alwaysShow false, so rows appear only for non-zero rounded
		// differences.
		if (alwaysShow || val != 0.0f) {
			GameObject clone = (GameObject)Instantiate (EquipStatus);
			clone.transform.SetParent (transform);
			UnityUIHelper.ResetTransform(clone.transform);
			
			var status = clone.GetComponent<UnityUIItemTooltipEquipStatus>();
			status.Name.text = label;
			
			if (val == 0.0f) {
				status.Tendency.text = "=";
				status.Tendency.color = ColorEqual;
				status.Value.color = ColorEqual;
			} else if (val < 0.0f) {
				status.Tendency.text = "-";
				status.Tendency.color = ColorNegative;
				status.Value.color = ColorNegative;
			} else {
				status.Tendency.text = "+";
				status.Tendency.color = ColorPositive;
				status.Value.color = ColorPositive;
			}
			
			// The sign already sits in Tendency, so Value shows the magnitude with no decimals,
			// followed by the suffix.
			status.Value.text = string.Format("{0:0}{1}", (Mathf.Abs(val)), suffix);
		}
	}
}
