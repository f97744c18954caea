/*
 * Shows a clan respect donation container and its donate button. Refresh reads items of type
 * "feature" as control values: donation allowed, a countdown end time, a multiplier, and one
 * weight entry per group. It scores the remaining items through ACRespectClanDonation and
 * multiplies the result. RefreshInfo turns the points and countdown into the info text, and
 * LateUpdate calls it every frame while a countdown runs. Donate sends the first context command
 * of the donate feature item.
 */
using System.Collections.Generic;
using PrilaRia;
using TalGameCommon.Data.Item;
using TalGameCommon.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class UnityUIRespectClanDonation : UnityUIItemContainer
{
	public Button ButtonDonate;
	public TextMeshProUGUI TextInfo;

	public string LangDonationGain;
	public string LangDonationWorth;

	private UnityUIRespectClanDonationList knownDonationList;
	private int donationPoints;
	private bool isCountdown;
	private int countdownTimer;
	/// <summary>
	/// Not reset by Refresh, so it keeps its last value, which is zero initially, when no
	/// multiplier item is present.
	/// </summary>
	private int multiplier;
	
	private void Start()
    {
        knownDonationList = gameObject.GetComponentInChildren<UnityUIRespectClanDonationList>();
        RefreshInfo();
    }
    
    private void LateUpdate()
    {
        if (isCountdown)
        {
            RefreshInfo();
        }
    }

    public void Donate()
    {
		// Looks for the donate feature item, and sending only happens when its item half is
		// non-null.
		var donationButton = EnumItemsWithDefinitions().FirstOrDefault(it => it.b.IniFileId == "feature-respect-donate");
		if (donationButton.a != null)
        {
			PrilaRia.InGameState.Instance.SendItemContextCommand( UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance, donationButton.a.Id, ItemContainerId,donationButton.b.ContextMenuCommands.First(), null);
        }
    }

    public override void Refresh()
    {
        var donationButtonEnabled = false;
        // Cleared first so that a countdown only runs while the timer feature item exists.
        // countdownTimer keeps its old value otherwise.
        isCountdown = false;
        var knownDonationEntries = new List<UnityUIRespectClanDonationList.Entry>();

        foreach (var item in EnumItemsWithDefinitions().Where(it => it.b.Type == "feature"))
        {
            switch (item.b.IniFileId)
            {
                case "feature-respect-donate":
                    donationButtonEnabled = true;
                    break;
                case "feature-respect-donate-timer":
                    isCountdown = true;
                    countdownTimer = item.a.Param;
                    break;
                case "feature-respect-donate-multiplier":
                    multiplier = item.a.Param;
                    break;
                case "feature-respect-donate-weight":
                    knownDonationEntries.Add(UnityUIRespectClanDonationList.CreateFromItem(item.a));
                    break;
            }
        }

        // Donating is possible only when the donate feature exists and no timer is running.
        ButtonDonate.interactable = donationButtonEnabled && !isCountdown;
        ButtonDonate.gameObject.GetComponentInChildren<TextMeshProUGUI>().text = isCountdown ? Tr._("Processing...") : Tr._("Donate");

        var notFeaturedDonationItem = EnumItemsWithDefinitions().Where(it => it.b.Type != "feature").ToList();
        var itemsAlreadyDonated = new Dictionary<string, float>();
        var itemsToBaseValue = new Dictionary<string, float>();
        foreach (var known in knownDonationEntries)
        {
            itemsAlreadyDonated[known.Name] = known.AlreadyDonated;
            // A later entry with the same group name overwrites an earlier one.
            itemsToBaseValue[known.Name] = known.GroupBaseValue;
            
        }

        var multiplierGap = UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance.Balancing.ClanRespectDonationStackChunkToRecalculateMultiplier;

        var currentGroupsNames = knownDonationEntries.Select(it => it.Name).ToList();
        var donationScore = ACRespectClanDonation.CalcualteDonationPointsForManyItems(notFeaturedDonationItem, currentGroupsNames, itemsAlreadyDonated, itemsToBaseValue, multiplierGap);
        // The cast applies to the score before the multiplication, so fractions are dropped first.
        // For example, 12.7 with a multiplier of 3 gives 36.
        donationPoints = (int)donationScore.a * multiplier;
        
        RefreshInfo();
        if (knownDonationList != null)
        {
            knownDonationList.List.set = knownDonationEntries;
        }
    }

    public void RefreshInfo()
    {
        // The countdown ends once the local extrapolated game time passes the timer value. After
        // that, LateUpdate stops calling this method.
        var diff = countdownTimer - (int)UKUnitySingletonManuallyCreated<Game>.Instance.GameTimeLocalExtrapolated;
        if (diff < 0)
        {
            isCountdown = false;
        }
        
        if (isCountdown)
        {
            // Format arguments are points, seconds left and multiplier times 100. For example, a
            // multiplier of 2 passes 200.
            UnityUIHelper.SetTextFormat(TextInfo, Tr._(LangDonationGain), donationPoints, diff, multiplier * 100);
        }
        else
        {
            UnityUIHelper.SetTextFormat(TextInfo, Tr._(LangDonationWorth), donationPoints, multiplier * 100);
        }
    }

    /// <summary>
    /// Closes the enclosing window, if there is one, instead of the container itself.
    /// </summary>
    public override void CloseContainer()
    {
        var wnd = GetComponentInParent<UnityUIWindow>();
        if (wnd != null)
        {
            wnd.Close();
        }
    }
}
