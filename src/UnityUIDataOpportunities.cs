/*
 * Groups opportunity entries, each an id with text, into tracked, other and completed lists.
 */
using System.Collections.Generic;
using System;

public class UnityUIDataOpportunities
{
    public List<Entry> Tracked;
    public List<Entry> Other;
    public List<Entry> Completed;

    [Serializable]
    public class Entry
    {
        public string Id;
        public string Text;
    }
}
