/*
 * A table that fills recruiting-list rows from Entry values. SetContent copies each entry into the
 * row's UnityUIClanRecruitingEntry component and switches its widgets on or off. Entries without
 * data show only the action button, labelled "Add your clan to the list". Spacer entries show the
 * Spacer object and skip the per-clan setup. The row component then receives the entry's Data and
 * flags, so its button handlers know which details view to open.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TalGameCommon.Utils;
using TalGame.Common.Api;
using Promises;

public class UnityUIClanRecruitingList : UnityUITable<UnityUIClanRecruitingList.Entry> {
	/// <summary>
	/// IsAllowedToSet becomes the row's IsCurrentClan and selects the edit view. IsDataAvailable
	/// tells whether Data holds a listed clan.
	/// </summary>
	public struct Entry {
		public ApiFinderSync.ClanEntry Data;
		public bool IsAllowedToSet;
		public bool IsDataAvailable;
		public bool IsSpacer;

		/// <summary>
		/// JoinMode 1 shows Apply, 2 shows Join and 0 shows Closed. Any other value shows none of
		/// the three buttons.
		/// </summary>
		public bool CanApply
		{
			get { return Data.JoinMode == 1; }
		}

		public bool CanJoin
		{
			get { return Data.JoinMode == 2; }
		}

		public bool CanClosed
		{
			get { return Data.JoinMode == 0; }
		}

		/// <summary>
		/// The name arrives asynchronously, so SetText receives the promise rather than a string.
		/// </summary>
		public Promise<string> GetMainServerName() {
		    return UKUnitySingletonManuallyCreated<DataServiceServers>.Instance.GetServerNameByAppId(Data.MainServerId);
		}
	}

	protected override void SetContent(int idx, Entry entry, GameObject contentEntry) {
		UnityUIClanRecruitingEntry uiEntry = contentEntry.GetComponent<UnityUIClanRecruitingEntry>();

	    int offsetInHours;

	    // Only the whole-hour part of the local UTC offset is used. At UTC+5:30 the offset is 5.
	    TimeSpan tzOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
	    offsetInHours = tzOffset.Hours;

		UnityUIHelper.SetText(uiEntry.Name, entry.Data.Name);
	    UnityUIHelper.SetText(uiEntry.Server, entry.GetMainServerName(), null);
	    // Prime time stays blank only when both bounds are negative. If just one bound is
	    // negative, the formula below still runs.
	    if (entry.Data.PrimeTimeStart < 0 && entry.Data.PrimeTimeEnd < 0)
	    {
	        UnityUIHelper.SetTextFormat(uiEntry.PrimeTime, "");
	    }
	    else
	    {
            // Converts the stored hours to local time and wraps them into 0–23. With start 20 and
            // offset -5: (20-5+24)%24 = 15. With start 22 and offset +3: 49%24 = 1.
            UnityUIHelper.SetTextFormat(uiEntry.PrimeTime, "{0}:00 to {1}:00", (entry.Data.PrimeTimeStart + offsetInHours + 24) % 24, (entry.Data.PrimeTimeEnd + offsetInHours + 24) % 24);
	    }
        UnityUIHelper.SetText(uiEntry.CharacterCount, entry.Data.NumberOfActiveChars.ToString());
	    // A listed clan shows "Edit" when it can be edited, otherwise "More". An unlisted entry
	    // invites the clan to add itself.
	    UnityUIHelper.SetText(uiEntry.TextAction, entry.IsDataAvailable ?
		    (entry.IsAllowedToSet ? Tr._("Edit") : Tr._("More"))
			: Tr._("Add your clan to the list"));

        if (uiEntry.Name != null)
        {
            uiEntry.Name.gameObject.SetActive(entry.IsDataAvailable);
        }
        if (uiEntry.Server != null)
        {
            uiEntry.Server.gameObject.SetActive(entry.IsDataAvailable);
        }
        if (uiEntry.Languages != null)
        {
            uiEntry.Languages.SetActive(entry.IsDataAvailable);
        }
        if (uiEntry.PrimeTime != null)
        {
            uiEntry.PrimeTime.gameObject.SetActive(entry.IsDataAvailable);
        }
        if (uiEntry.CharacterCount != null)
        {
            uiEntry.CharacterCount.gameObject.SetActive(entry.IsDataAvailable);
        }
		if (uiEntry.ButtonApply != null) {
			uiEntry.ButtonApply.gameObject.SetActive (entry.IsDataAvailable && entry.CanApply);
		}
		if (uiEntry.ButtonJoin != null) {
			uiEntry.ButtonJoin.gameObject.SetActive (entry.IsDataAvailable && entry.CanJoin);
		}
		if (uiEntry.ButtonClosed != null) {
			uiEntry.ButtonClosed.gameObject.SetActive (entry.IsDataAvailable && entry.CanClosed);
		}
		if (uiEntry.ButtonAction != null) {
			uiEntry.ButtonAction.gameObject.SetActive(!entry.IsSpacer);
		}
		if (uiEntry.Spacer != null) {
			uiEntry.Spacer.SetActive(entry.IsSpacer);
		}
		if (uiEntry.Row != null) {
			// The row is hidden only for a spacer that carries no data.
			uiEntry.Row.SetActive(entry.IsDataAvailable || !entry.IsSpacer);
		}
		// Spacers stop here, so their flags, Data and background colours are left as they were.
		if (entry.IsSpacer) {
			return;
		}

	    if (entry.IsDataAvailable)
	    {
            // A flag matches only when its GameObject name equals one comma-separated item
            // exactly.
            string[] languages = !string.IsNullOrEmpty(entry.Data.Languages) ? entry.Data.Languages.Trim().Split(',') : null;
		    int flagCount = 0;
		    if (uiEntry.Flags != null) {
		        foreach (var item in uiEntry.Flags) {
                    bool show = false;
		            if (languages != null) {
		                foreach (string language in languages) {
		                    // At most three flags are shown, in the order of the Flags array
		                    // rather than the language list. With five matching languages, only
		                    // the first three matching flags in Flags light up.
		                    if (flagCount >= 3) {
		                        break;
		                    }
                            if (item.name == language)
                            {
                                show = true;
		                        flagCount++;
                                break;
                            }
		                }
		            }
		            item.SetActive(show);
		        }
		    }
	    }


		// These fields are what DoMore, DoJoin and DoApply read when the row's buttons are
		// pressed.
		uiEntry.Data = entry.Data;
		uiEntry.IsCurrentClan = entry.IsAllowedToSet;
	    uiEntry.IsRegistered = entry.IsDataAvailable;

		foreach (var background in uiEntry.Backgrounds)
		{
		    // Alternating striping: even rows are fully opaque and odd rows use alpha 0.667.
		    background.color = (idx%2) == 0 ? new Color(1f,1f,1f, 1f) : new Color(1f,1f,1f, 0.667f);
		}
	}

	/// <summary>
	/// Entry does not override Equals, so the default struct equality compares every field.
	/// </summary>
	protected override bool IsContentEntryEqual(Entry a, Entry b) {
		return a.Equals(b);
	}
}
