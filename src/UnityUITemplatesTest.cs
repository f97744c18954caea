/*
 * Fills child Skills and Items components with sample definitions at Awake so the UI templates
 * have data to show. It then builds a static balancing container for GlobalBalancing that reuses
 * those same definition objects, together with default balancing and an empty recipe list.
 */
using UnityEngine;
using TalGameCommon.Data;
using TalGameCommon.Data.Item;

public class UnityUITemplatesTest : MonoBehaviour {
	// Use this for initialization
	void Awake () {

		var skills = GetComponentInChildren<Skills> ();
		skills.SkillDefinitions = new SkillDefinitions () {
			Definitions = new SkillDefinition[] {
				new SkillDefinition(){ Id = 1, Name = "A skill" },
				new SkillDefinition(){ Id = 2, Name = "Another skill" },
				new SkillDefinition(){ Id = 3, Name = "Event more skill" }
			}
		};
		var items = GetComponentInChildren<Items> ();
		items.ItemDefinitions = new ItemDefinitions () {
			Definitions = new ItemDefinition[] {
				new ItemDefinition(){ Id = 1, Name = "Trash", IsStackable = true }
			}
		};

		// Hack, we need this information
		var g = GetComponentInChildren<GlobalBalancing> ();
		// This reads items.ItemDefinitions and skills.SkillDefinitions, so it must stay after both
		// assignments above or it would pick up whatever values they held before.
		g.StaticBalancingContainer = new StaticBalancingContainer () {
			Balancing = new Balancing(),
			ItemDefinitions = items.ItemDefinitions,
			ItemRecipes = new ItemRecipes() {
				Recipes = new ItemRecipe[] {}
			},
			SkillDefinitions = skills.SkillDefinitions
		};
	}
}
