using TalGameCommon.Data;
using TalGameCommon.Data.Item;
using TalGameCommon.Data.Opportunities;
using UnityEngine;

/// <summary>
/// <para>
/// This contains the only "real" balancing references.
/// It's a singleton because the balancing is static.
/// </para>
/// 
/// <para>
/// Other stuff like UIBalancing most well should be compatible with this and stored within the Balancing sections.
/// </para>
/// 
/// </summary>
public class GlobalBalancing : UKUnitySingletonManuallyCreated<GlobalBalancing> {
    /// <summary>
    /// Every accessor reads from the container instead of holding its own copy, so assigning
    /// Balancing here replaces what all other accessors see through StaticBalancingContainer.
    /// </summary>
    public Balancing Balancing {
        get { return StaticBalancingContainer.Balancing; }
        set { StaticBalancingContainer.Balancing = value; }
    }
    public ItemDefinitions ItemDefinitions {
        get { return StaticBalancingContainer.ItemDefinitions; }
    }
    public SkillDefinitions SkillDefinitions {
        get { return StaticBalancingContainer.SkillDefinitions; }
    }
    public ItemRecipes ItemRecipes {
        get { return StaticBalancingContainer.ItemRecipes; }
    }
    public OpportunityDefinitions OpportunityDefinitions {
        get { return StaticBalancingContainer.OpportunityDefinitions; }
    }


    public EmptyCharacterStats EmptyCharacterStats {
        get { return StaticBalancingContainer.EmptyCharacterStats; }
    }

    /// <summary>
    /// Hidden from the Inspector, so the container is created in code and not filled from
    /// serialized scene data.
    /// </summary>
    [HideInInspector]
    public StaticBalancingContainer StaticBalancingContainer = new StaticBalancingContainer ();
}
