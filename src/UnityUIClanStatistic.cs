/*
 * Shows one statistics page. Init sets the title and page key and requests data from
 * DataServiceStatistics. The callback stores the response and Refresh fills the ranking table, the
 * viewer's own line and the last-update time. isRequestRunning allows one request at a time. If
 * PageKey changed while a request was in flight, the reply is dropped and a new request is made
 * for the current key. OnEnable clears the table and requests again once a key exists.
 */
using System.Collections.Generic;
using TalGameCommon.Utils;
using TalGameCommon.Data.Statistics;
using UnityEngine;

public class UnityUIClanStatistic : MonoBehaviour {
	public TMPro.TextMeshProUGUI Title;
	public TMPro.TextMeshProUGUI ClanTitle;
	public TMPro.TextMeshProUGUI OwnRank;
	public TMPro.TextMeshProUGUI OwnName;
	public TMPro.TextMeshProUGUI OwnScore;
	public TMPro.TextMeshProUGUI LastUpdateTime;

	public UnityUIClanStatisticList ContainerClanStatistic;

	public string Prefix;
	public string Suffix;
	public string FormatString;

	private StatisticsList stats;
    private string PageKey;

    public void Init(string title, string key)
	{
		UnityUIHelper.SetTextFormat(Title, "{0}{1}{2}", Prefix, title, Suffix);
        PageKey = key;
	    Request();
	}

    void OnEnable()
    {
	    // ContainerClanStatistic is used here without a null check, unlike in Refresh.
	    ContainerClanStatistic.Clear();
        if (PageKey != null)
            Request();
    }

    private bool isRequestRunning;
    private void Request()
    {
        // A call made while a request is running is ignored. A key change in the meantime is
        // caught by the comparison in the callback.
        if (isRequestRunning || UKUnitySingletonManuallyCreated<DataServiceStatistics>.Instance == null) return;

        isRequestRunning = true;
        // Captures the key at send time so the reply can be checked against the current PageKey.
        var requestedKey = this.PageKey;
        UKUnitySingletonManuallyCreated<DataServiceStatistics>.Instance.RequestStatistics(this.PageKey, this.gameObject, (response) =>
        {
            this.isRequestRunning = false;
            if (requestedKey != this.PageKey)
            {
                this.Request();
                return;
            }
            this.stats = response;
            // Refresh runs only for a reply that matches the current key, so stats always belongs
            // to the page shown.
            this.Refresh();
        });
    }

    private void Refresh() {
		if (stats == null) {
		    return;
		}

		var entries = new List<UnityUIClanStatisticList.Entry>();
		if (stats.Entries != null) {
			foreach (var stat in stats.Entries) {
				entries.Add(new UnityUIClanStatisticList.Entry() {
					Rank = stat.Rank,
						Name = stat.Text,
						Score = stat.Score
				});
			}
		}

		var e = stats.Self;
		// A missing Self entry shows "-" and "no clan" in place of rank and score.
		if (e != null) {
		    OwnRank.text = string.Format("#{0}", e.Rank);
		    OwnName.text = e.Text;
		    OwnScore.text = e.Score.ToString();
		}
		else {
		    OwnRank.text = "-";
		    OwnName.text = "no clan";
		    OwnScore.text = "-";
		}

		if (ContainerClanStatistic != null) {
			ContainerClanStatistic.List.Set = entries;
		}

		LastUpdateTime.text = string.Format("{0}: {1}", Tr._("INGAME_UI.LAST_UPDATE"), TimeUtils.FormatNice(stats.UnixTimestampOfLastUpdate));
	}
}
