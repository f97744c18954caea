/*
 * Drives the crafting window. Picking a blueprint in BlueprintGroups calls
 * SelectRecipieOfItemDefinition, which stores the blueprint id and its linked recipe, resets the
 * sliders to the recipe's parts and redraws everything. Refresh reads the sliders as relative
 * values and uses the recipe to compute per-part costs, balance and stat values, then colours each
 * slider row and the total. RefreshResource lists the blueprint's fixed costs against the items in
 * Contributions. Craft sends the slider values, container id and optional custom name to the
 * server. On success it reselects the same blueprint, which clears the name and zeroes the
 * sliders.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using PrilaRia;
using TalGameCommon;
using TalGameCommon.Data;
using TalGameCommon.Data.Item;
using TalGameCommon.Utils;
using UnityEngine;
using UnityEngine.UI;

public class UnityUICrafting : UnityUIItemContainer
{
    public UnityUIItemList Contributions;

    public UnityUICraftTopMenuList BlueprintGroups;
    
    public TMPro.TextMeshProUGUI TextCraftingDescription;
    public TMPro.TextMeshProUGUI TextCraftedBy;
    public TMPro.TextMeshProUGUI TextCraftedTitle;
    public TMPro.TextMeshProUGUI TextTotal;
    
    public Image RecipeIcon;

    public string CustomItemName;

    public GameObject PanelCrafting;

    public Color ColorNeutral = new Color(255, 255, 255, 255);
    public Color ColorNegative = new Color(255, 0, 0, 255);
    public Color ColorPositive = new Color(0, 255, 0, 255);
    public Color ColorHidden = new Color(63, 63, 63, 255);

    /// <summary>
    /// Both fields are set only by SelectRecipieOfItemDefinition. Reset, Refresh and
    /// RefreshResource read them.
    /// </summary>
    private ItemRecipe recipe;
    private int itemBlueprintDefinitionId;

    private UnityUICraftingCost craftingCost;

    private void Start()
    {
        // Blueprints are kept out of the contribution list, so only material items count toward
        // costs. Items with no definition are still listed.
        Contributions.WherePredicate = (item, def) => def == null || def.Type != "blueprint";
        
        // The panel stays hidden until a blueprint is selected.
        PanelCrafting.SetActive(false);
        craftingCost = GetComponent<UnityUICraftingCost>();
    }

    public override void Update()
    {
        base.Update();

        // When the contributed items change, costs are redrawn, because the red and green marks
        // depend on how many items are contributed.
        if (Contributions.IsRefreshed)
        {
            OnRefreshItemList();
        }
    }

    public void OnRefreshItemList()
    {
        Refresh();
        RefreshResource();
    }

    public void Rename()
    {
        // The new name is applied only through the callback. Selecting another recipe clears it.
        UnityUIPopupText.Instance.Open("craft-rename", Tr._("INGAME_UI.CRAFT_RENAME_POPUP_TITLE"),
            Tr._("INGAME_UI.CRAFT_RENAME_POPUP_TEXT"), (string newName) =>
            {
                CustomItemName = newName;

                RefreshName();
            });
    }
    
    void RefreshCraftedBy()
    {
        // "???" is shown when there is no locally controlled character.
        string who = LocalControlled.Instance != null ? LocalControlled.Instance.GetBody().Name : "???";
        
        UnityUIHelper.SetTextFormat(TextCraftedBy, Tr._("INGAME_UI.CRAFTED_BY"), who);
    }

    public void LootAll()
    {
        
    }

    /// <summary>
    /// This reads recipe, so a recipe has to be selected first.
    /// </summary>
    public void Reset()
    {
        foreach (UnityUICraftingSliderLink link in this.gameObject.EnumComponentsDeep<UnityUICraftingSliderLink>())
        {
            if (recipe.GetPart(link.Name) != null)
            {
                // Sliders for parts in the recipe get the range -1 to 1 and start at 0. Because
                // SliderLink scales by ValueSteps, that is -10 to 10 with the default of 10.
                link.Set(-1, 0, 1);
            }
            else
            {
                // Sliders for parts the recipe lacks get min and max of 0, which locks them at 0.
                link.Set(0, 0, 0);
            }
        }
    }

    public void RefreshResource()
    {
        // The id is 0 until a blueprint is chosen, and nothing is listed then.
        if (itemBlueprintDefinitionId > 0)
        {
            ItemDefinition readable = UKUnitySingletonManuallyCreated<Items>.Instance.GetDefinitionById(itemBlueprintDefinitionId);

            if (readable.Costs != null)
            {
                List<UnityUICraftingCost.Entry> costEntries = new List<UnityUICraftingCost.Entry>();

                // Costs maps a readable item id to the required amount. Each key is resolved to a
                // full definition for its icon, name and tooltip.
                foreach (var kvp in readable.Costs)
                {
                    ItemDefinition itemDef =
                        UKUnitySingletonManuallyCreated<Items>.Instance.FindItemDefinitionByReadableId(kvp.Key);

                    // The count is looked up by the definition id as a string, the same key
                    // Refresh uses for per-part costs.
                    bool itemEnough = Contributions.GetItemCountByDefinitionId(itemDef.Id.ToString()) >= kvp.Value;
                    
                    
                    costEntries.Add(new UnityUICraftingCost.Entry()
                    {
                        Icon = itemDef.Asset,
                        Cost = kvp.Value,
                        CostName = itemDef.Name,
                        Enough = itemEnough,
                        TooltipTitle = itemDef.Name,
                        TooltipDescription = itemDef.Description
                    });
                }

                // The cost table is optional: it comes from GetComponent in Start and may be
                // missing.
                if (craftingCost != null && craftingCost.List != null)
                {
                    craftingCost.List.set = costEntries;
                }
            }
        }
    }

    public void SelectRecipieOfItemDefinition(int itemDefinitionId)
    {
        // A custom name belongs to one craft, so choosing a blueprint clears it before RefreshName
        // runs.
        CustomItemName = null;
        
        PanelCrafting.SetActive(true);
        
        RefreshCraftedBy();

        itemBlueprintDefinitionId = itemDefinitionId;

        ItemDefinition itemBlueprintDefinition = UKUnitySingletonManuallyCreated<Items>.Instance.GetDefinitionById(itemDefinitionId);

        // The recipe comes from the blueprint definition's LinkedRecipeId. Reset and Refresh then
        // use it.
        recipe = GlobalBalancing.Instance.ItemRecipes.FindById(itemBlueprintDefinition.LinkedRecipeId);

        Debug.Log(Tr._(itemBlueprintDefinition.Name));

        UnityUIHelper.SetText(TextCraftedTitle,
            Tr._(itemBlueprintDefinition.Name));

        RefreshName();

        UnityUIHelper.SetSprite(RecipeIcon, UnityUISprites.Instance.GetByName(itemBlueprintDefinition.Asset));

        // The sliders are reset after the new recipe is assigned, because Reset reads it. They are
        // reset before Refresh, so costs are computed from zeroed sliders.
        Reset();
        Refresh();
        RefreshResource();
    }

    public void Craft()
    {
        Debug.Log(itemBlueprintDefinitionId);

        // These are the slider positions divided by ValueSteps, keyed by slider name.
        Dictionary<string, float> values = GetRelativeSliderValues();

        foreach (var kvp in values)
        {
            Debug.LogFormat("{0}={1}", kvp.Key, kvp.Value);

        }

        InGameState.Instance.DeferredSendCraftWithRecipe(Game.Instance, Contributions.ItemContainerId, itemBlueprintDefinitionId, values,
                                                        CustomItemName)
            .Done(response =>
            { 
                // Reselecting after success redraws the panel, zeroes the sliders and drops the
                // custom name, ready for the next craft.
                SelectRecipieOfItemDefinition(itemBlueprintDefinitionId);
            })
            .Fail(response =>
            {
                // The server's message is shown as it is.
                UKMessenger.Broadcast("popup.show", response.DebugMessage);
            });
    }

    public void OnSliderChange(UnityUICraftingSliderLink link, float val)
    {
        // The moved slider and its value are not used. Every row is recomputed, because costs and
        // balance depend on all sliders together.
        Refresh();
    }

    private Dictionary<string, float> GetRelativeSliderValues()
    {
        Dictionary<string, float> values = new Dictionary<string, float>();

        foreach (UnityUICraftingSliderLink link in this.gameObject.EnumComponentsDeep<UnityUICraftingSliderLink>())
        {
            // Sliders that share a Name collapse into one key, and the last one found wins.
            values[link.Name] = link.Get();
        }

        return values;
    }

    public override void Refresh()
    {
        // The blueprint menu is rebuilt even when no recipe is selected.
        BlueprintGroups.Refresh();

        if (recipe != null)
        {
            Dictionary<string, float> values = GetRelativeSliderValues();
            // costs is keyed by item definition id. balance.a is the overall balance and balance.b
            // holds each part's balance. balanceValues holds the resulting stat value for each
            // part.
            Dictionary<int, int> costs = recipe.CalculateCosts(values);
            UKTuple<float, Dictionary<string, float>> balance = recipe.CalculateBalancing(values);
            Dictionary<string, float> balanceValues = recipe.CalculateValues(values);

            foreach (UnityUICraftingSliderLink link in this.gameObject.EnumComponentsDeep<UnityUICraftingSliderLink>())
            {
                ItemRecipe.VariablePart part = recipe.GetPart(link.Name);

                if (part != null)
                {
                    // A part whose cost item does not appear in the costs only gets "-" as its
                    // cost text.
                    if (costs.ContainsKey(part.CostsItemDefinitionId))
                    {
                        ItemDefinition itemBlueprint = UKUnitySingletonManuallyCreated<Items>.Instance.GetDefinitionById(itemBlueprintDefinitionId);
                        // The blueprint's Provides links to the definition of the item actually
                        // produced. Its weapon or armor type chooses the base stats the slider
                        // values are compared with.
                        ItemDefinition itemInstance = UKUnitySingletonManuallyCreated<Items>.Instance.GetDefinitionByIniFileId(itemBlueprint.Provides);

                        CharacterStatsChanges ready = null;

                        if (itemInstance.IsEquipmentWeapon)
                        {
                            ready = GlobalBalancing.Instance.EmptyCharacterStats.FindByWeapon(itemInstance.EquipmentWeapon);
                        }
                        else if (itemInstance.IsEquipmentArmor)
                        {
                            ready = GlobalBalancing.Instance.EmptyCharacterStats.FindByArmor(itemInstance.EquipmentArmor);
                        }

                        // The balance is shown ten times larger and rounded. Example: 0.34 becomes
                        // 3 and -0.06 becomes -1.
                        int balanceValue = Mathf.RoundToInt(balance.b[link.Name] * 10);
                        
                        float relativeValue = 0;

                        // Each known stat name picks its base value. A slider with any other name
                        // is compared with 0.
                        if (link.Name == "health_max")
                        {
                            relativeValue = ready.HealthMax;
                        }
                        else if (link.Name == "energy_max")
                        {
                            relativeValue = ready.EnergyMax;
                        }
                        else if (link.Name == "determination")
                        {
                            relativeValue = ready.Determination;
                        }
                        else if (link.Name == "run_speed")
                        {
                            relativeValue = ready.RunSpeedRel;
                        }
                        else if (link.Name == "cast_speed")
                        {
                            relativeValue = ready.CastSpeed;
                        }
                        else if (link.Name == "refresh_speed")
                        {
                            relativeValue = ready.RefreshSpeed;
                        }
                        else if (link.Name == "physical_resistance")
                        {
                            relativeValue = ready.PhysicalResistance;
                        }
                        else if (link.Name == "mental_resistance")
                        {
                            relativeValue = ready.MentalResistance;
                        }
                        
                        // The shown value is the change from the base stats, scaled for display.
                        // Example: value 1.2, base 1.0 and ValueFormatMultiplier 100 give 20.
                        float value = Mathf.Round((balanceValues.Get(link.Name) - relativeValue) * link.ValueFormatMultiplier);
                        string valueFormatted = string.Format(link.ValueFormat, value);

                        if (value == 0)
                        {
                            // A zero change is dimmed only if this part's balance is also 0.
                            // Otherwise it is shown in the neutral colour.
                            link.TextValue.color = balanceValue == 0 ? ColorHidden : ColorNeutral;
                        }
                        else if (value < 0)
                        {
                            link.TextValue.color = ColorNegative;
                        }
                        else
                        {
                            link.TextValue.color = ColorPositive;
                        }

                        if (balanceValue == 0)
                        {
                            link.TextBalance.color = ColorHidden;
                        }
                        else if (balanceValue < 0)
                        {
                            link.TextBalance.color = ColorNegative;
                        }
                        else
                        {
                            link.TextBalance.color = ColorPositive;
                        }

                        if (costs[part.CostsItemDefinitionId] > 0)
                        {
                            link.TextCosts.color = ColorNeutral;
                        }
                        else
                        {
                            link.TextCosts.color = ColorHidden;
                        }

                        // valueFormatted is already a string, so the {0:0} pattern leaves it
                        // unchanged and ValueFormat decides what is shown.
                        link.TextValue.text = string.Format("{0:0}", valueFormatted);
                        link.TextBalance.text = string.Format("{0:0}", balanceValue);

                        if (costs[part.CostsItemDefinitionId] == 0)
                        {
                            // The resource icon is faded to a quarter opacity when this part costs
                            // nothing.
                            link.IconResource.color = new Color(1, 1, 1, 0.25f);
                        }
                        else
                        {
                            link.IconResource.color = new Color(1, 1, 1, 1f);
                        }

                        // The cost turns red through a rich-text colour tag when the contributed
                        // count of that item is below the cost.
                        if (Contributions.GetItemCountByDefinitionId(part.CostsItemDefinitionId.ToString()) >= costs[part.CostsItemDefinitionId])
                        {
                            link.TextCosts.text = string.Format("{0:0}", costs[part.CostsItemDefinitionId]);
                        }
                        else
                        {
                            link.TextCosts.text = string.Format("<color=#ff0000>{0:0}</color>", costs[part.CostsItemDefinitionId]);
                        }
                    }
                    else
                    {
                        link.TextCosts.text = "-";
                    }
                }
                else
                {
                    link.TextCosts.text = "-";
                }
            }

            #region TOTAL

            // The total is green only when the ten-times balance rounds to 0, and red otherwise.
            // Example: balance.a 0.04 gives 0.4, which rounds to 0 and shows green.
            UnityUIHelper.SetColor(TextTotal, Mathf.RoundToInt(balance.a * 10) == 0 ? ColorPositive : ColorNegative, 0.1f);
            UnityUIHelper.SetTextFormat(TextTotal, "{0:0}", balance.a * 10);

            #endregion
        }
    }

    public override void CloseContainer()
    {
        // Closing goes through the enclosing UnityUIWindow and not through this component.
        GetComponentInParent<UnityUIWindow>().Close();
    }
    
    public void RefreshName()
    {
        if (!string.IsNullOrEmpty(CustomItemName))
        {
            // A custom name is shown in quotes. Without one, the description label is emptied.
            UnityUIHelper.SetTextFormat(TextCraftingDescription, "\"{0}\"", CustomItemName);
        }
        else
        {
            UnityUIHelper.SetText(TextCraftingDescription, "");
        }
    }
}
