/*
 * Fills OpportunityList with the tracked opportunities from OpportunitiesManager, pulling them
 * once at Start when the manager exists. EntriesUpdate copies the entries into a new list before
 * assigning it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UnityUIOpportunitiesHUD : MonoBehaviour {
    public UnityUIOpportunityList OpportunityList;

    private void Start () {
        if (UKUnitySingletonManuallyCreated<OpportunitiesManager>.Instance != null) {
            EntriesUpdate(UKUnitySingletonManuallyCreated<OpportunitiesManager>.Instance.GetData());
        }
    }

    public void EntriesUpdate (UnityUIDataOpportunities opportunityEntries) {
        // When nothing is tracked, the list is left as it was rather than cleared.
        if (opportunityEntries.Tracked != null && opportunityEntries.Tracked.Count > 0) {
            List<UnityUIDataOpportunities.Entry> l = new List<UnityUIDataOpportunities.Entry>();
            foreach(UnityUIDataOpportunities.Entry entry in opportunityEntries.Tracked) {
                l.Add(entry);
            }

            if (OpportunityList != null) {
                OpportunityList.List.set = l;
            }
        }
    }
}
