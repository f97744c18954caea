using U3D.KVO;
using UnityEngine;

/// <summary>
/// The entries of a leaderboard, best first, as an observable list: LeaderboardController
/// rebuilds its rows whenever the list is set.
/// </summary>
public class LeaderboardModel : MonoBehaviour
{
    public class TLeaderboardEntry
    {
        public string name;
        public int score;
    }

    public ListObserving<TLeaderboardEntry> leaderboard = new ListObserving<TLeaderboardEntry>();
}
