using System.Collections;
using System.Linq;
using TalGameCommon.Data.Statistics;
using U3D.KVO;
using UnityEngine;

/// <summary>
/// The entries of a leaderboard, best first, as an observable list: LeaderboardController
/// rebuilds its rows whenever the list is set. Each time it is enabled it loads the entries of its
/// page from the leaderboard service (DataServiceStatistics), asking again each second until the
/// service answers.
/// </summary>
public class LeaderboardModel : MonoBehaviour
{
    public class TLeaderboardEntry
    {
        public string name;
        public int score;
    }

    /// <summary>
    /// The page of DataServiceStatistics the entries come from, e.g. "Respect".
    /// </summary>
    public string Page;

    public ListObserving<TLeaderboardEntry> leaderboard = new ListObserving<TLeaderboardEntry>();

    void OnEnable()
    {
        StartCoroutine(CoLoad());
    }

    IEnumerator CoLoad()
    {
        StatisticsList loaded = null;
        while (loaded == null)
        {
            if (UKUnitySingletonManuallyCreated<DataServiceStatistics>.Instance != null)
            {
                UKUnitySingletonManuallyCreated<DataServiceStatistics>.Instance.RequestStatistics(Page, gameObject, it => loaded = it);
            }
            yield return new WaitForSeconds(1f);
        }
        leaderboard.set = loaded.Entries.OrderBy(it => it.Rank).Select(it => new TLeaderboardEntry { name = it.Text, score = it.Score }).ToList();
    }
}
