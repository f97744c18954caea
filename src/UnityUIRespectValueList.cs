/*
 * Item container view for respect donation items. Refresh turns each feature item with the weight
 * definition into an entry of the clan donation list found among the parents. Donate sends the
 * donate item's first context command to the server.
 */
using System.Collections.Generic;
using System.Linq;

using ValuesCountPair = UKTuple<TalGameCommon.Data.Item.Item, TalGameCommon.Data.Item.ItemDefinition>;

public class UnityUIRespectValueList : UnityUIItemContainer
{
	private UnityUIRespectClanDonationList knownDonationList = null;

	private void Start()
	{		
		knownDonationList = gameObject.GetComponentInParent<UnityUIRespectClanDonationList>();
	}

	public void Donate()
	{
		// Only the first item whose definition id is feature-respect-donate is used.
		var donateItemWithDefiniton = this.EnumItemsWithDefinitions().FirstOrDefault(it => it.b.IniFileId == "feature-respect-donate");

        if (donateItemWithDefiniton.a != null)
		{
			PrilaRia.InGameState.Instance.SendItemContextCommand(PrilaRia.Game.Instance, donateItemWithDefiniton.a.Id, ItemContainerId, donateItemWithDefiniton.b.ContextMenuCommands.First());
		}
	}

	public override void Refresh()
	{
		var valuesWithCount = new List<UnityUIRespectClanDonationList.Entry>();

		// Only feature items are considered; the donate and timer items are skipped, and any other
		// feature id also adds nothing.
		foreach (var itemWithDefiniton in this.EnumItemsWithDefinitions().Where(it => it.b.Type == "feature"))
		{
			var id = itemWithDefiniton.b.IniFileId;
			{				
				if (id == "feature-respect-donate")        
                    continue;
				if (id == "feature-respect-donate-timer") 
                    continue;
				if (id == "feature-respect-donate-weight")
					valuesWithCount.Add(UnityUIRespectClanDonationList.CreateFromItem(itemWithDefiniton.a));
			}	
		}

		if (knownDonationList != null)
			knownDonationList.List.set = valuesWithCount;
	}

	public override void CloseContainer()
	{
		var window = GetComponentInParent<UnityUIWindow>();
		if (window != null)
			window.Close();
	}
}
