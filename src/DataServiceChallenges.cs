/*
 * Tracks the active challenges of the current login session and plays a sound when a challenge's
 * completion state changes. Start is a coroutine. For each new session ID it requests the active
 * flag and the challenge list once, then enables the periodic Refresh until the ID changes. Both
 * paths feed CheckSuccess, which compares each challenge with the state it saw before.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TalGame.Common.Api;
using TalGameCommon.Data;

public class DataServiceChallenges : UKUnitySingletonManuallyCreated<DataServiceChallenges>
{
    List<ApiChallenges.Challenge> activeChallenges = new List<ApiChallenges.Challenge>();
    bool isChallengesActive = false;
    public float ActiveChallengeRefreshTimeout = 300.0f;
    public string SoundComplete;
    /// <summary>
    /// Holds the last known completion state per challenge ID. It is cleared on every successful
    /// login, so the first list after a login only records states and plays no sounds.
    /// </summary>
    Dictionary<string, bool> resolvedChallenges = new Dictionary<string, bool>();

    private bool requestActiveChallenges;

    IEnumerator Start()
    {
        // The interval is read only here, so changing ActiveChallengeRefreshTimeout later has no
        // effect. The first Refresh comes one full interval after Start.
        InvokeRepeating( "Refresh", this.ActiveChallengeRefreshTimeout, this.ActiveChallengeRefreshTimeout );

        UKMessenger.AddListener( "session.login.ok", this.gameObject, () =>
        {
            this.resolvedChallenges = new Dictionary<string, bool>();
        } );

        while ( true )
        {
            this.isChallengesActive = false;
            this.activeChallenges.Clear();
            while ( UKUnitySingletonManuallyCreated<NewSession>.Instance == null || string.IsNullOrEmpty( UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId ) )
            {
                yield return null;
            }
            string sessionId = UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId;
            UKUnitySingletonManuallyCreated<ChallengesRestApi>.Instance.IsActive( sessionId ).Done( ( result ) =>
            {
                this.isChallengesActive = result;
            } );
            UKUnitySingletonManuallyCreated<ChallengesRestApi>.Instance.ListActiveChallenges( sessionId ).Done( ( result ) =>
            {
                this.activeChallenges.Clear();
                this.activeChallenges.AddRange( result );
                this.CheckSuccess( result );
            } );
            // Refresh works only while this flag is set. The inner wait ends when the session ID
            // changes or the NewSession instance disappears.
            this.requestActiveChallenges = true;
            while ( UKUnitySingletonManuallyCreated<NewSession>.Instance != null && UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId == sessionId )
            {
                yield return null;
            }
            this.requestActiveChallenges = false;
        }
    }

    void Refresh()
    {
        if ( this.requestActiveChallenges && UKUnitySingletonManuallyCreated<ChallengesRestApi>.Instance != null && UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId != null )
        {
            UKUnitySingletonManuallyCreated<ChallengesRestApi>.Instance.ListActiveChallenges( UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId ).Done( ( result ) =>
            {
                this.activeChallenges.Clear();
                this.activeChallenges.AddRange( result );
                this.CheckSuccess( result );
            } );
        }
    }

    public void CheckSuccess( List<ApiChallenges.Challenge> result )
    {
        foreach ( var chlng in result )
        {
            if ( chlng.Type != "locked" )
            {
                // With a goal of 10, a current score of 9 is recorded as false; a later list with
                // 10 flips it to true and plays the sound. A change from true back to false also
                // plays it. A challenge seen for the first time is only recorded, so challenges
                // already complete at login stay silent.
                bool success = chlng.ScoreCurrent >= chlng.ScoreGoal;
                if ( this.resolvedChallenges.ContainsKey( chlng.Id ) )
                {
                    if ( this.resolvedChallenges[chlng.Id] != success )
                    {
                        UKMessenger.Broadcast( "audio.play_sound", this.SoundComplete );
                    }
                    this.resolvedChallenges[chlng.Id] = success;
                }
                else
                {
                    this.resolvedChallenges.Add( chlng.Id, success );
                }
            }
        }
    }

    public bool IsActiveIfThere()
    {
        return this.isChallengesActive;
    }

    public List<ApiChallenges.Challenge> GetActiveChallenges()
    {
        // Returns the live list, which later responses clear and refill in place.
        return this.activeChallenges;
    }
}
