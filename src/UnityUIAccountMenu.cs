/*
 * Fills an account panel with the player's name, title, portrait, fame rank and counts of
 * completed challenges, owned characters and unlocked customization options. SetState is the usual
 * entry: it disables the button for the current menu state and calls TryToRefresh, which lets
 * Refresh run at most once per RefreshTimeout seconds. Refresh starts several asynchronous
 * requests, and each Done callback writes its own label whenever it completes, so the labels can
 * fill in any order. RefreshAvatar also runs whenever "avatar.refresh" is sent through
 * UKMessenger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Promises;
using TalGame.Common;
using TalGame.Common.Api;
using static TalGame.Common.Api.ApiChallenges;
using TalGameCommon.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UnityUIAccountMenu : MonoBehaviour 
{
    [Header("Profile")]
    public TMPro.TextMeshProUGUI Name;
    public TMPro.TextMeshProUGUI Title;
    public Image Profile;
    [Header("Buttons")]
    public Button Character;
    public Button Challenge;
    public Button Customize;
    [Header("Stats")]
    public TMPro.TextMeshProUGUI CharacterCount;
    public TMPro.TextMeshProUGUI FameCount;
    public TMPro.TextMeshProUGUI UnlockCount;
    [Header("Badge Stats")]
    public GameObject ChallengesBadge;
    public GameObject CustomizeBadge;
    public TMPro.TextMeshProUGUI ChallengesCount;
    public TMPro.TextMeshProUGUI CustomizeCount;
    [Header("Translation")]
    public string LangCharacterCount;
    public string LangFameRank;
    public string LangUnlockedOptions;

    private ApiCluster apiCluster;

    [Tooltip("Used to know all the available customization group ids")]
    public UnityUICustomizeCharacter CustomizeCharacter;

    /// <summary>
    /// Minimum number of seconds between refreshes that SetState triggers.
    /// </summary>
    public float RefreshTimeout = 60f;

    /// <summary>
    /// Time.time of the last refresh attempt; 0 means none has happened yet.
    /// </summary>
    private float lastRefreshTime;

    private void Start()
    {
        UKMessenger.AddListener("avatar.refresh", gameObject, (UKCallback)RefreshAvatar);
    }

    private void TryToRefresh()
    {
        // Example: with RefreshTimeout 60 and the last refresh at 100 s, a call at 130 s is
        // skipped and a call at 161 s runs. The "> 0" test always lets the first call through.
        if (lastRefreshTime > 0f && Time.time - lastRefreshTime < RefreshTimeout)
        {
            return;
        }

        // The timestamp is stored before Refresh runs, so a call made while no session exists
        // still starts a new 60-second window.
        lastRefreshTime = Time.time;

        Refresh();
    }

    private void Refresh()
    {
        // Without a session id nothing is requested, and the labels keep their previous values.
        if (NewSession.Instance == null || String.IsNullOrEmpty(NewSession.Instance.SessionId))
        {
            return;
        }

        var config = ClientConfig.Instance;
        var sessionId = NewSession.Instance != null ? (string)NewSession.Instance.SessionId : null;
        // A new ApiCluster is built from the configured URL on every refresh and kept in the field
        // for the callbacks below.
        apiCluster = new ApiCluster(config.UrlApiCluster);
        
        // Challenge, avatar and customization data are only requested when the challenges REST
        // singleton exists; the character count further down runs either way.
        var cRest = ChallengesRestApi.Instance;
        if (cRest != null)
        {
            cRest
                .ListActiveChallenges(sessionId)
                .Done(results =>
                    {
                        var activeCount = 0;
                        foreach (var result in results)
                        {
                            // Locked challenges are skipped, and the badge counts unlocked ones
                            // whose score has reached the goal; for example 5/5, 3/5 and a locked
                            // 9/5 give 1.
                            if (result.Type == "locked")
                                continue;
                            if (result.ScoreCurrent >= result.ScoreGoal)
                                activeCount++;
                        }

                        UnityUIHelper.SetTextFormat(ChallengesCount, "{0}", activeCount);
                        ChallengesBadge.SetActive(activeCount >= 1);
                    }
                );

            RefreshAvatar();


            { // customization is special case and loads stuff per tab

                // Every group's request adds its number of non-IsNone entries to this shared
                // counter, and Deferred.When shows the total only after all of them finish; groups
                // with 4 and 2 such entries display the translated text for 6.
                var customizeMaxCount = 0;
                Deferred.When(CustomizeCharacter.CustomizeContainers.Select(it => it.Group).ToList().Select(groupId =>
                {
                    return DataServiceCustomizations.Instance.RequestEntries(groupId).Done(l =>
                    {
                        customizeMaxCount += l.Count(it => !it.IsNone);
                    });
                }).Cast<Promise>().ToList()).Done(() =>
                {
                    UnityUIHelper.SetTextFormat(UnlockCount, Tr._(LangUnlockedOptions, customizeMaxCount));
                });
            }
        }

        // Character count: fetch the clusters, keep those whose Group matches the configured
        // ClusterGroup, request the characters of each, sum them into charMaxCount, and write the
        // label once every request is done.
        apiCluster.GetClusters().Done(clusters =>
        {
            var charMaxCount = 0;
            Deferred.WhenE(clusters.Where(it =>
                it.Group == ClientConfig.Instance.ClusterGroup).Select(it =>
            {
                return apiCluster.GetCharacters(sessionId, it.Id).Done(characters =>
                {
                    charMaxCount += characters.Count;
                });
            }).Cast<Promise>()).Done(() =>
            {
                UnityUIHelper.SetTextFormat(CharacterCount, Tr._(LangCharacterCount, charMaxCount));
            });
        });
    }

    private void RefreshAvatar()
    {
        // The level of the session's status goes into the fame label, and the whole status goes to
        // SetStatus.
        ChallengesRestApi.Instance
            .GetStatus(NewSession.Instance.SessionId)
            .Done(statusInfo =>
            {
                UnityUIHelper.SetTextFormat(FameCount, Tr._(LangFameRank, statusInfo.Level));
                SetStatus(statusInfo);
            });
    }

    public void SetStatus(Status statusInfo)
    {
        UnityUIHelper.SetText(Name, statusInfo.Name);
        UnityUIHelper.SetColor(Name, ConvertColor(statusInfo.Color));
        UnityUIHelper.SetText(Title, Tr._(statusInfo.Title));
        
        // The image entry is invalidated in UnityUISprites before the lookup, and the lookup sends
        // the session id in an X-Session-Id header.
        UnityUISprites.Instance.Invalidate(statusInfo.Image);
        var headers = new Dictionary<string, string>()
        {
            {"X-Session-Id", NewSession.Instance.SessionId}
        };
        UnityUISprites.Instance.GetByUrlOrName(statusInfo.Image, headers).Done(sprite => { Profile.sprite = sprite; });
    }
    
    /// <summary>
    /// Scales 0–255 channels to Unity's 0–1 range, so R 255, G 128, B 0 becomes (1, 0.502, 0) with
    /// alpha 1; a null color gives white.
    /// </summary>
    public Color ConvertColor(ColorInfo colorInfo)
    {
        if (colorInfo != null)
        {
            return new Color(colorInfo.R / 255f, colorInfo.G / 255f, colorInfo.B / 255f);
        }
        return Color.white;
    }

    /// <summary>
    /// Disables the button of the menu the player is already in, leaves the other two clickable,
    /// then asks for a throttled refresh.
    /// </summary>
    public void SetState(FSMOutOfGameMenu.State state)
    {
        Character.interactable = state != FSMOutOfGameMenu.State.MAIN_CHAR;
        Challenge.interactable = state != FSMOutOfGameMenu.State.MAIN_CHALLENGE;
        Customize.interactable = state != FSMOutOfGameMenu.State.MAIN_CUSTOMIZE;
        TryToRefresh();
    }
}
