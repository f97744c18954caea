/*
 * Drives the in-game respect donation panel. It asks the server, or fixed sample data when IsTest
 * is set, for general donation info, the history of respect given and details about a chosen
 * recipient, then updates the texts, the button and the history table. Each query goes through a
 * Prom* method that wraps an InGameState request in a Deferred, which resolves with the response
 * payload or rejects on failure. Give works in steps: a query that describes the recipient, a
 * yes/no popup, and only then the actual give request, after which RefreshAll reloads the panel.
 */
using Promises;
using PrilaRia;
using TalGame.Common;
using TalGameCommon.Data;
using TalGameCommon.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ExitGames.Client.Photon;
using System;
using System.Collections.Generic;

/// <summary>
/// UI Respect Donation Ingame
/// </summary>
public class UnityUIRespectDonation : MonoBehaviour
{
    [Tooltip("InputField for Entering a Name")]
    public InputField InputRespect;
    [Tooltip("ButtonRespect for Entering a Name")]
    public Button ButtonRespect;
    [Tooltip("Container for Respect Donations")]
    public UnityUIRespectDonationList ContainerRespect;

    [Tooltip("Displays Donation Tokens")]
    public TextMeshProUGUI TextDonationTokens;
    [Tooltip("Displays when donating is possible")]
    public TextMeshProUGUI TextDonationTime;

    /// <summary>
    /// When true, each Prom* method resolves at once with fixed sample data and no server request
    /// is sent.
    /// </summary>
    [Tooltip("Are test results simulated?")]
    public bool IsTest = false;

    /// <summary>
    /// DonationName
    /// </summary>
    public string DonationName;

    /// <summary>
    /// TextToken
    /// </summary>
    public string TextToken;
    /// <summary>
    /// TextSpend
    /// </summary>
    public string TextSpend;
    /// <summary>
    /// TextWait
    /// </summary>
    public string TextWait;

    /// <summary>
    /// Fetches the respect this character has given, newest first, starting at index start and
    /// capped at limit. In test mode the same five sample entries come back whatever start and
    /// limit are. The server reply resolves with its payload as is, and only a failed request
    /// rejects.
    /// </summary>
    private Promise<List<RespectHistoryEntry>> PromQueryRespectHistoryOrderByNewestFirst(int start, int limit)
    {
        var defer = new Deferred<List<RespectHistoryEntry>>();
        if (IsTest)
        {
            List<RespectHistoryEntry> points = new List<RespectHistoryEntry>();
            points.Add(new RespectHistoryEntry
            {
                Name = "1.",
                IsPlayer = true,
                Points = 123,
                UnixTimestamp = 1449596956
            });
            points.Add(new RespectHistoryEntry
            {
                Name = "2.",
                IsPlayer = true,
                Points = 333,
                UnixTimestamp = 1449496956
            });
            points.Add(new RespectHistoryEntry
            {
                Name = "3.",
                IsPlayer = false,
                Points = 1,
                UnixTimestamp = 1439596956
            });
            points.Add(new RespectHistoryEntry
            {
                Name = "4.",
                IsPlayer = false,
                Points = 1,
                UnixTimestamp = 1429596956
            });
            points.Add(new RespectHistoryEntry
            {
                Name = "5.",
                IsPlayer = false,
                Points = 1,
                UnixTimestamp = 1419596956
            });
            defer.Resolve(points);
        }
        else
        {
            InGameState.Instance.DeferredSendRespectQueryCharacterHistoryGiven(Game.Instance, start, limit)
                .Done(r => defer.Resolve(r.Payload<List<RespectHistoryEntry>>())).Fail(() => defer.Reject());

        }
        return defer;
    }

    /// <summary>
    /// Static so it can be called without a panel instance, with test mode passed in explicitly;
    /// the instance overload below forwards its own IsTest.
    /// </summary>
    public static Promise<GeneralRespectInfo> PromQueryGeneralRespectInfo(bool isTest)
    {
        var defer = new Deferred<GeneralRespectInfo>();
        if (isTest)
        {
            defer.Resolve(new GeneralRespectInfo
            {
                UnixTimestampEndOfRespectPhase = 1231232, 
                DonationTokensLeft = 3,
                IsDonationPossible = true,
            });
        }
        else
        {
            InGameState.Instance.DeferredSendRespectQueryGeneralInfo(Game.Instance)
                .Done(r => defer.Resolve(r.Payload<GeneralRespectInfo>())).Fail(() => defer.Reject());
        }
        return defer;
    }

    /// <summary>
    /// Queries the General information what respect donations are still possible
    /// </summary>
    private Promise<GeneralRespectInfo> PromQueryGeneralRespectInfo()
    {
        return PromQueryGeneralRespectInfo(IsTest);
    }

    /// <summary>
    /// Asks the server who the given name refers to and how many points each possible recipient
    /// would get, without donating anything. In test mode the name and the isPlayer flag are echoed
    /// back.
    /// </summary>
    private Promise<GiveRespectInfo> PromQueryGiveRespect(string name, bool isPlayer)
    {
        var defer = new Deferred<GiveRespectInfo>();
        if (IsTest)
        {
            defer.Resolve(new GiveRespectInfo
            {
                PlayerName = name,
                IsPlayer = isPlayer
            });
        }
        else
        {
            InGameState.Instance.DeferredSendRespectQueryGive(Game.Instance, name, isPlayer)
                .Done(r =>
                {
                    // A reply that arrives without ReturnCode.Success still counts as a failure,
                    // so the caller's Fail handler runs.
                    if (!r.Returns(ReturnCode.Success))
                    {
                        defer.Reject();

                        return;
                    }
                    defer.Resolve(r.Payload<GiveRespectInfo>());
                })
                .Fail(() => defer.Reject());
        }
        return defer;
    }

    /// <summary>
    /// Performs the actual donation to the named player (isPlayer true) or clan (false). The test
    /// branch ignores both arguments and returns a fixed player result.
    /// </summary>
    private Promise<GiveRespectInfo> PromGiveRespect(string name, bool isPlayer)
    {
        var defer = new Deferred<GiveRespectInfo>();
        if (IsTest)
        {
            defer.Resolve(new GiveRespectInfo
            {
                IsPlayer = true,
                PlayerName = "The Player",
                PlayerPoints = 123
            });
        }
        else
        {
            InGameState.Instance.DeferredSendRespectGive(Game.Instance, name, isPlayer)
                .Done(r =>
                {
                    if (!r.Returns(ReturnCode.Success))
                    {
                        defer.Reject();

                        return;
                    }
                    defer.Resolve(r.Payload<GiveRespectInfo>());
                }).Fail(() => defer.Reject());
        }
        return defer;
    }

    private void Start()
    {
        // Placeholder texts until the first server reply. TextToken takes the tokens left, the XP
        // until the next token and a hex colour; TextSpend takes a time amount and a unit key.
        TextDonationTokens.SetTextFormat(TextToken.t(), 0, 100, "FF0000");
        TextDonationTime.SetTextFormat(TextSpend.t(), 0, "TIME.MINUTES");
        RefreshAll();



        RefreshGeneralInfo();
    }

    public void RefreshGeneralInfo()
    {
        PromQueryGeneralRespectInfo().Done(i =>
        {
            int currentTimestamp = ((int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds);
            // Remaining seconds are divided by 60 and rounded, e.g. 170 seconds left gives 2.83,
            // which rounds to 3 minutes.
            int timeTillDonationPossibleMinutes = Mathf.RoundToInt((i.UnixTimestampEndOfRespectPhase - currentTimestamp) / 60.0f);
            // Above 60 minutes the value switches to fractional hours: 150 minutes shows 2.5 with
            // TIME.HOURS, while exactly 60 stays as 60 minutes. A phase end that has already
            // passed gives a negative number of minutes.
            float timeDisplayed = timeTillDonationPossibleMinutes > 60 ? timeTillDonationPossibleMinutes / 60.0f : timeTillDonationPossibleMinutes;
            string timeMeasure = timeTillDonationPossibleMinutes > 60 ? "TIME.HOURS" : "TIME.MINUTES";
            // Green when at least one token is left, red otherwise; the hex string is passed as a
            // format argument to TextToken.
            string tokenColor = (i.DonationTokensLeft >= 1) ? "00FF00" : "FF0000";

            // Donating needs a spare token and no donation yet this round; if either is missing,
            // the button is disabled.
            if (i.DonationTokensLeft >= 1 && !i.HasDonatedThisRound)
            {
                ButtonRespect.interactable = true;
            }
            else
            {
                ButtonRespect.interactable = false;
            }

            TextDonationTokens.SetTextFormat(TextToken.t(),
	            i.DonationTokensLeft, i.ActiveXpTillNextToken,
	            tokenColor);
            // Nachdem einmal gegeben wurde, kann es erst nach der hier berechneten Zeit wieder Respekt gegeben werden
            if (false == i.HasDonatedThisRound)
            {
                TextDonationTime.SetTextFormat(TextSpend.t(), timeDisplayed, timeMeasure.t());
            }
            else
            {
                TextDonationTime.SetTextFormat(TextWait.t(), timeDisplayed, timeMeasure.t());
            }
        });
    }

    public void Give()
    {
        // Always queries as a player (isPlayer true) using DonationName; the reply says whether
        // that name matches a player, a clan or both.
        PromQueryGiveRespect(DonationName, true)
            .Done(info =>
            {
                string msg = "INGAME_UI.ERROR".t();
                string option = "INGAME_UI.DONATE".t();
                string option2 = "INGAME_UI.CANCEL".t();
                // A recipient matched but the combined points are zero. For example, IsPlayer with
                // PlayerPoints 0 and no clan gives 0, so the user is asked to pick someone else
                // before any dialog opens.
                if ((info.IsPlayer || info.IsClan))
                {
                    int points = 0;
                    if (info.IsPlayer) points += info.PlayerPoints;
                    if (info.IsClan) points += info.ClanPoints;
                    if (points == 0)
                    {
                        UKMessenger.Broadcast("popup.show", "INGAME_UI.CHOOSE_ANOTHER_RECIPIENT".t());
                        return;
                    }
                }
                if (info.IsPlayer)
                {
	                // When both match, the message shows only the player's points, and the two
	                // buttons offer Player or Clan instead of Donate and Cancel.
	                if (info.IsClan)
	                {
		                msg = string.Format("INGAME_UI.GIVE_RESPECT_PLAYER_OR_CLAN_QUESTION".t(), info.PlayerName, info.PlayerPoints);
		                option = "INGAME_UI.PLAYER".t();
		                option2 = "INGAME_UI.CLAN".t();
	                }
	                else
	                {
                        msg = string.Format("INGAME_UI.GIVE_RESPECT_PLAYER_QUESTION".t(), info.PlayerName, info.PlayerPoints);
	                }					
                }
                else if (info.IsClan)
	                msg = string.Format("INGAME_UI.GIVE_RESPECT_CLAN_QUESTION".t(), info.ClanName, info.ClanPoints);
                else
                {
                    // Neither a player nor a clan matched, so the popup reports that there is no
                    // receiver and nothing is offered.
                    msg = string.Format("INGAME_UI.GIVE_RESPECT_NO_RECEIVER".t());
			        UKMessenger.Broadcast("popup.show", msg);  
                    return;
                } 

				// The first callback gives to the offered recipient: the player when there is one,
				// otherwise the clan. The second callback acts only when both matched, so with a
				// single recipient the Cancel option does nothing. Each successful give reloads
				// the whole panel.
				UKUnitySingletonManuallyCreated<UnityUIPopupYesNo>.Instance.Open("give_respect", "INGAME_UI.GIVE_RESPECT".t(), msg, option, option2,
					() => 
					{ // UKOptions1 <- give player what was offered
						if (info.IsPlayer)
							PromGiveRespect(info.PlayerName, true).Done(points => { RefreshAll(); });
						else if (info.IsClan)
							PromGiveRespect(info.ClanName, false).Done(points => { RefreshAll(); });
                    },
					() => 
					{ // UKOptions2 <- give clan what was offered
                        if (info.IsPlayer && info.IsClan)
                            PromGiveRespect(info.ClanName, false).Done(points => { RefreshAll(); });
                    });				
            }
            )
            .Fail(() => {UKMessenger.Broadcast("popup.show", "INGAME_UI.CANT_GIVE_RESPECT_YOURSELF".t());});
    }

    public void RefreshAll()
    {
        RefreshGeneralInfo();
        RefreshHistory();

    }

    #region History

    /// <summary>
    /// Requested as the limit, with start 0, when the history of respect given is loaded.
    /// </summary>
    public int HistoryLength = 20;

    public void RefreshHistory()
    {
        
        PromQueryRespectHistoryOrderByNewestFirst(0, HistoryLength).Done(l =>
        {
            // The container may be unassigned, and then the fetched list is dropped; otherwise
            // List.set hands the whole list to the table.
            if (ContainerRespect != null)
                ContainerRespect.List.set = l;
        });
    }

    #endregion
}
