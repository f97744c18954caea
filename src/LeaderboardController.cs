/*
 * Keeps a UI list in step with the model's leaderboard. On Start it subscribes to the leaderboard
 * observable, and every change rebuilds the container's rows from scratch, one row per entry
 * numbered from 1.
 */
using UnityEngine;
using System.Collections.ObjectModel;

public class LeaderboardController : MonoBehaviour
{
    // Dependencies
    public LeaderboardRow rowPrefab;
    public RectTransform leaderboardContainer;
    public LeaderboardModel model;

    void Start()
    {
        // Register to observe changes in the leaderboard data
        model.leaderboard.RegisterObserver(UpdateLeaderboard);
    }

    private void UpdateLeaderboard(ReadOnlyCollection<LeaderboardModel.TLeaderboardEntry> oldLeaderboard, ReadOnlyCollection<LeaderboardModel.TLeaderboardEntry> leaderboard)
    {
        // Delete all rows
        while (leaderboardContainer.childCount > 0)
        {
            // DestroyImmediate lowers childCount at once; a deferred Destroy would leave child 0
            // in place and this loop would never end.
            DestroyImmediate(leaderboardContainer.GetChild(0).gameObject);
        }

        // Recreate the rows
        int i = 1;
        foreach (LeaderboardModel.TLeaderboardEntry entry in leaderboard)
        {
            LeaderboardRow lr = Instantiate(rowPrefab);
            lr.Set(i, entry.name, entry.score);
            i++;
            lr.transform.SetParent(leaderboardContainer);
        }
    }
}
