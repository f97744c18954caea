/*
 * Shows the player's active, non-locked challenges as a table in the HUD. It polls the challenge
 * data service every five seconds, after a first fetch in Start. Each poll turns the challenges
 * into Entry values and hands the list to the table, whose SetContent fills the icon, text,
 * reward, score and score colour of each row. The whole object is hidden when no challenge
 * remains.
 */
using System;
using System.Collections.Generic;
using TalGame.Common.Api;
using TalGameCommon.Utils;
using UnityEngine;

public class UnityUIChallengeHUD : UnityUITable<UnityUIChallengeHUD.Entry>
{
    public Sprite ToggleOnIcon;
    public Sprite ToggleOffIcon;
    public Color StartColor = Color.red;
    public Color ProcessColor = Color.yellow;
    public Color FinishedColor = Color.green;

    void Start()
    {
        // The first repeat fires only after 5 seconds, so the direct call fills the HUD at once.
        InvokeRepeating("RefreshChallenges", 5f, 5f);
        RefreshChallenges();
    }

    protected override void SetContent(int idx, Entry entry, GameObject contentEntry)
    {
        UnityUIChallengeItemHUD view = contentEntry.GetComponent<UnityUIChallengeItemHUD>();
        // The icon stays the off sprite until the current score reaches the goal.
        UnityUIHelper.SetSprite(view.Icon, (entry.ScoreCurrent < entry.ScoreGoal) ? ToggleOffIcon : ToggleOnIcon);
        UnityUIHelper.SetTextFormat(view.Text, "{0} ({1}: {2}F)", Tr.__(entry.Text), Tr._("Reward"), entry.Xp);
        if (entry.ScoreCurrent < entry.ScoreGoal)
        {
            UnityUIHelper.SetText(view.Score, string.Format("{0} / {1}", entry.ScoreCurrent, entry.ScoreGoal));
        }
        else
        {
            UnityUIHelper.SetText(view.Score, Tr._("CHALLENGES.DONE"));
        }
        // StartColor at a score of 0, ProcessColor below the goal, FinishedColor once the goal is
        // reached. With the defaults, 0 of 5 is red, 3 of 5 yellow and 5 of 5 green.
        UnityUIHelper.SetColor(view.Score, (entry.ScoreCurrent == 0) ? StartColor : ((entry.ScoreCurrent < entry.ScoreGoal) ? ProcessColor : FinishedColor), 0.1f);
    }

    /// <summary>
    /// Default struct Equals compares every field, so two entries are equal only if id, text, type,
    /// both scores and XP all match.
    /// </summary>
    protected override bool IsContentEntryEqual(Entry a, Entry b)
    {
        return a.Equals(b);
    }

    public void RefreshChallenges()
    {
        // Returns early while a parent is inactive; an HUD hidden by this method for an empty list
        // keeps refreshing and shows itself again once challenges are available.
        if (transform.parent != null && !transform.parent.gameObject.activeInHierarchy)
        {
            return;
        }
        List<ApiChallenges.Challenge> challenges = UKUnitySingletonManuallyCreated<DataServiceChallenges>.Instance.GetActiveChallenges();

        List<Entry> list = new List<Entry>();
        foreach (ApiChallenges.Challenge challenge in challenges)
        {
            // Challenges of type "locked" never appear in the HUD.
            if (challenge.Type != "locked")
            {
                list.Add(new Entry
                {
                    Id = challenge.Id,
                    Text = challenge.Text,
                    Type = challenge.Type,
                    ScoreCurrent = challenge.ScoreCurrent,
                    ScoreGoal = challenge.ScoreGoal,
                    Xp = challenge.Xp,
                });
            }
        }

        if (List != null)
        {
            List.set = list;
        }

        // The object's active state follows the filtered list even when List is null.
        gameObject.SetActive(list.Count > 0);
    }

    public struct Entry
    {
        public string Id;
        public string Text;
        public string Type;
        public int ScoreCurrent;
        public int ScoreGoal;
        public int Xp;
    }
}
