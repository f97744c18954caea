/*
 * Drives the challenges screen. When shown, it claims pending rewards, tops up and lists the
 * active challenges, and loads the player's level status so a progress bar can animate from the
 * old XP to the new. Update moves the shown XP toward the target each frame and steps up a level,
 * fetching that level's rewards, each time the bar fills. It also rebuilds the reward list when a
 * reward's unlock state no longer matches the shown XP. xpMin and xpMax are shared by Update,
 * OnScreenShow and RefreshRewards and hold the XP thresholds of the current and next level. A
 * language change rebuilds both lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrilaRia;
using TalGameCommon.Utils;
using UnityEngine;

public class UnityUIChallengesDraft : MonoBehaviour
{
    public UnityUIChallengeList ChallengeList;
    public UnityUIRewardList RewardList;
    public UnityUIStatusbarDescription Statusbar;
    public UnityUIRewardIconList IconList;
    public GameObject BuyInfo;

    public float LevelUpSpeed = 1f;
    public float LevelUpEndSpeed = 1f;
    public Color[] IconColors;
    public string SoundLevelup;
    public string SoundUnlock;
    
    /// <summary>
    /// Animation state: lvlOld and xpOld are what the bar shows, xpNew is the target, and xpMin and
    /// xpMax bound the current level. OnScreenShow sets them from the server.
    /// </summary>
    private int lvlOld = 0;
    private int lvlNew = 0;
    private float xpOld = 0f;
    private float xpNew = 0f;
    private float xpMin = 0;
    private float xpMax = 0;
    private List<TalGame.Common.Api.ApiChallenges.Reward> rewardsLocal;
    private List<TalGame.Common.Api.ApiChallenges.LevelInfo> levelInfoLocal;
    private List<TalGame.Common.Api.ApiChallenges.Challenge> lastChallenges;
        
    private void Start()
    {
        UKMessenger.AddListener<string>("translation.language", gameObject, (lang) =>
        {
            RewardList.Rebuild();
            ChallengeList.Rebuild();
        });
    }

    private void Update()
    {
        // Update does nothing once the shown XP equals the target.
        if (xpOld != xpNew)
        {
            // Eases toward the target, capped at the level's top and scaled by LevelUpEndSpeed,
            // and snaps once within 0.5 so the animation ends instead of approaching forever.
            xpOld = Mathf.Lerp(xpOld, Mathf.Min(xpNew, xpMax) * LevelUpEndSpeed, Time.deltaTime * LevelUpSpeed);
            if (xpOld >= Mathf.Min(xpNew, xpMax) - 0.5)
            {
                xpOld = Mathf.Min(xpNew, xpMax);
            }

            // Reaching xpMax moves to the next level. For example, with LevelUpEndSpeed 1,
            // thresholds 0, 100 and 250, and XP going from 40 to 180, the bar fills to 100. Level
            // 1 then spans 100 to 250, and the bar goes on to 180, showing (180-100)/(250-100) ≈
            // 0.53.
            if (xpOld == xpMax)
            {
                lvlOld++;
                xpMin = levelInfoLocal.FirstOrDefault((it) => { return it.Level == lvlOld; }).Xp;
                xpMax = levelInfoLocal.FirstOrDefault((it) => { return it.Level == lvlOld + 1; }).Xp;
                Statusbar.SetLevel(lvlOld);
                // Request new rewards and refresh on done
                UKUnitySingletonManuallyCreated<ChallengesRestApi>.Instance.ListRewards(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId, (int)xpMin + 1, (int)xpMax).Done((List<TalGame.Common.Api.ApiChallenges.Reward> rewards) => {
                    // Rewards for the new range xpMin+1 to xpMax arrive asynchronously and replace
                    // the reward list when done.
                    rewardsLocal = rewards;
                    RefreshRewards(rewardsLocal, xpOld);
                });
                UKMessenger.Broadcast("audio.play_sound", SoundLevelup);
            }

            Statusbar.SetExperience(xpOld, xpMax);
            Statusbar.SetValue((xpOld - xpMin) / (xpMax - xpMin));

            // If any listed reward's unlock flag disagrees with the shown XP, the reward list is
            // rebuilt and the unlock sound played.
            if (RewardList.List.get.Count > 0)
            {
                foreach (UnityUIRewardList.Entry entry in RewardList.List.get)
                {
                    if (entry.IsUnlocked != entry.UnlockXp <= xpOld)
                    {
                        RefreshRewards(rewardsLocal, xpOld);
                        UKMessenger.Broadcast("audio.play_sound", SoundUnlock);
                    }
                }
            }
        }
    }

    private void OnScreenShow()
    {
        // The buy hint shows only for players who do not own the game.
        if(BuyInfo != null) BuyInfo.SetActive(!UKUnitySingletonManuallyCreated<NewSession>.Instance.OwnsGame);
        // Request rewards and update view on success
        UKUnitySingletonManuallyCreated<ChallengesRestApi>.Instance.RequestRewards(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId).Done((TalGame.Common.Api.ApiChallenges.RewardChanges changes) =>
        {
            // Received rewards trigger a broadcast, and the rest of the chain runs either way.
            if (changes.Rewards != null && changes.Rewards.Count > 0)
            {
                UKMessenger.Broadcast("challenge.received_rewards");
            }

            // The top-up and challenge listing run alongside the status request below, and both
            // start only after the reward request is done.
            UKUnitySingletonManuallyCreated<ChallengesRestApi>.Instance.RequestFillup(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId).Done(() =>
            {
                UKUnitySingletonManuallyCreated<ChallengesRestApi>.Instance.ListActiveChallenges(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId).Done((List<TalGame.Common.Api.ApiChallenges.Challenge> challenges) =>
                {
                    lastChallenges = challenges;
                    RefreshChallenges(challenges);
                });
            });

            // Request level progress and update on sucess
            UKUnitySingletonManuallyCreated<ChallengesRestApi>.Instance.GetStatus(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId).Done((TalGame.Common.Api.ApiChallenges.Status statusInfo) =>
            {
                // Request level info for statusbar
                UKUnitySingletonManuallyCreated<ChallengesRestApi>.Instance.GetLevels(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId).Done((List<TalGame.Common.Api.ApiChallenges.LevelInfo> levelInfo) =>
                {
                    // The animation starts at the old level and XP from the reward response and
                    // runs toward its new XP. levelInfoLocal is kept for the level-ups in Update.
                    levelInfoLocal = levelInfo;
                    lvlOld = changes.LevelOld;
                    xpOld = changes.XpOld;
                    xpNew = changes.XpNew;
                    // Thresholds are looked up by level number: the current level's Xp is the
                    // floor and the next level's Xp the ceiling.
                    xpMin = levelInfo.FirstOrDefault((it) => { return it.Level == lvlOld; }).Xp;
                    xpMax = levelInfo.FirstOrDefault((it) => { return it.Level == lvlOld + 1; }).Xp;
                    // Request rewards and refresh on done
                    UKUnitySingletonManuallyCreated<ChallengesRestApi>.Instance.ListRewards(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId, (int)xpMin + 1, (int)xpMax).Done((List<TalGame.Common.Api.ApiChallenges.Reward> rewards) => {
                        rewardsLocal = rewards;
                        RefreshRewards(rewardsLocal, xpOld);
                    });
                    // The level label uses the status response, while the bar uses the old values
                    // so Update can animate upward.
                    Statusbar.SetLevel(statusInfo.Level);
                    Statusbar.SetExperience(xpOld, xpMax);
                    Statusbar.SetValue((xpOld - xpMin) / (xpMax - xpMin));
                });
            });
        });
    }

    private void OnScreenHide()
    {

    }

    /// <summary>
    /// Non-owners get a buy entry first, then each non-locked challenge follows in server order. A
    /// null ChallengeList or List leaves the view unchanged.
    /// </summary>
    public void RefreshChallenges(List<TalGame.Common.Api.ApiChallenges.Challenge> challenges)
    {
        List<UnityUIChallengeList.Entry> list = new List<UnityUIChallengeList.Entry>();

        if (!UKUnitySingletonManuallyCreated<NewSession>.Instance.OwnsGame)
        {
            list.Add(new UnityUIChallengeList.Entry
            {
                Id = "no-id-buy",
                Name = "MENU.SECOND_DAILY_CHALLENGE",
                UnixTimestampStart = 0,
                UnixTimestampEnd = 0,
                Group = "GROUP",
                Type = "daily",
                ScoreCurrent = 0,
                ScoreGoal = 1,
                Xp = 0,
                Image = null,
                CanRedraw = false,
                Text = "MENU.GET_A_SUPPORTER_PACK_TO_UNLOCK_SLOT",
                Locked = false,
                IsBuy = true
            });
        }
        foreach (TalGame.Common.Api.ApiChallenges.Challenge challange in challenges)
        {
            if (challange.Type != "locked")
            {
                list.Add(new UnityUIChallengeList.Entry
                {
                    Id = challange.Id,
                    Name = challange.Name,
                    UnixTimestampStart = challange.UnixTimestampStart,
                    UnixTimestampEnd = challange.UnixTimestampEnd,
                    Group = challange.Group,
                    Type = challange.Type,
                    ScoreCurrent = challange.ScoreCurrent,
                    ScoreGoal = challange.ScoreGoal,
                    Xp = challange.Xp,
                    Image = challange.Image,
                    CanRedraw = challange.CanRedraw,
                    Text = challange.Text,
                    Locked = challange.Type == "locked"
                });
            }
        }
        if (ChallengeList != null && ChallengeList.List != null)
        {
            ChallengeList.List.set = list;
        }
    }

    /// <summary>
    /// Rewards are sorted by unlock XP and take colours from IconColors by position, or white past
    /// its end. Each also gets an icon whose Position is its fraction of the current level range;
    /// for example, UnlockXp 175 in 100 to 250 gives 0.5. IsUnlocked is true for rewards at or
    /// below the given XP.
    /// </summary>
    public void RefreshRewards(List<TalGame.Common.Api.ApiChallenges.Reward> rewards, float xp)
    {
        List<UnityUIRewardList.Entry> list = new List<UnityUIRewardList.Entry>();
        List<UnityUIRewardIconList.Entry> listi = new List<UnityUIRewardIconList.Entry>();

        int i = 0;
        foreach (TalGame.Common.Api.ApiChallenges.Reward reward in rewards.OrderBy((it) => { return it.UnlockXp; }))
        {
            Color entryColor = IconColors.Length > i ? IconColors[i] : Color.white;
            list.Add(new UnityUIRewardList.Entry
            {
                Id = reward.Id,
                Name = reward.Name,
                Type = reward.Type,
                UnlockXp = reward.UnlockXp,
                Image = reward.Image,
                Text = reward.Text,
                IsUnlocked = xp >= reward.UnlockXp,
                Color = entryColor
            });
            listi.Add(new UnityUIRewardIconList.Entry
            {
                Position = (reward.UnlockXp - xpMin) / (xpMax - xpMin),
                Color = entryColor
            });
            i++;
        }
        if (RewardList != null && RewardList.List != null)
        {
            RewardList.List.set = list;
            IconList.List.set = listi;
        }
    }

    /// <summary>
    /// Redraws one challenge on the server, then tops up and lists the challenges again, replacing
    /// the shown ones. A challenge list row's redraw button calls this.
    /// </summary>
    public void RequestRedraw(string challengeId)
    {
        UKUnitySingletonManuallyCreated<ChallengesRestApi>.Instance.RequestRedraw(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId, challengeId).Done(() => {
            UKUnitySingletonManuallyCreated<ChallengesRestApi>.Instance.RequestFillup(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId).Done(() => {
                UKUnitySingletonManuallyCreated<ChallengesRestApi>.Instance.ListActiveChallenges(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId).Done((List<TalGame.Common.Api.ApiChallenges.Challenge> challenges) =>
                {
                    lastChallenges = challenges;
                    RefreshChallenges(challenges);
                });
            });
        });
    }
}
