/*
 * Plain data record for one character as shown in the UI: identity, resource pools with maxima and
 * regeneration, casting progress, experience and weight values, flags, links to other entities and
 * lives. It has no behaviour of its own; other code writes and reads the values. The DetImmunity
 * properties only repackage the immunity fields into the same current, max and regeneration shape
 * that the other pools use.
 */
using System.Collections.Generic;
using TalGameCommon.Data;
using UnityEngine;

public class UnityUIDataCharacter : MonoBehaviour
{
    public enum DataCharacterType
    {
        Self,
        Party,
        Clan,
        Other,
        Mob
    }

    public enum DataCharacterAlliance
    {
        None,
        Friend,
        Enemy
    }

    public int Id;

    public string Name              = "ThePlayer";
    public float Health             = 100;
    public float HealthMax          = 100;
    public float HealthReg          = 0;
    public float Energy             = 50;
    public float EnergyMax          = 50;
    public float EnergyReg          = 0;
    public float DetMin             = 0;
    public float Det                = 50;
    public float DetMax             = 50;
    public float DetReg             = 0;
    public Vector2 Position;
    public Vector3 HeadOffset       = new Vector3(0, 2, 0);
    /// <summary>
    /// Starts empty rather than null, unlike the entity link lists below, which stay null until
    /// assigned.
    /// </summary>
    public List<EffectType> Effects = new List<EffectType>(); 

    public bool IsKo;
    public Transform InGameCharacterTransform;

    public string ClanName;
    public int ClanId;

    /// <summary>
    /// Both default to their first members, Self and None, until assigned.
    /// </summary>
    public DataCharacterType Type;
    public DataCharacterAlliance Alliance;

    public string CastIcon;
    public double CastFinishGameTime;
    public double CastStartGameTime;
    public float CastPercentage;
    public float CastDuration;
    public bool IsCasting;

    public int Level;

    public float XPCap;
    public float XPCurrent;
    public float XPMin;
    public float XPMax;
    public float XPConsumable;
    public float XPConsumableMax;
    public float XPConsumableMultiplier;
    public float XpConsumableRemainingRested;
    public float XPActivities;
    public float XPActivitiesMax;
    public float XpActivitiesMultiplier;
    public float XpAcitivitiesRemainingRested;
    public float WeightCurrent;
    public float WeightMax;

    public bool IsFriendly;
    public bool IsLookingForClan;
    public bool IsCalled;
    public bool IsSpectator;

    public bool IsDeterminationImmunityActive;
    public EntityPositionInfo RespawnPointInfo;

    public bool HasLimitedLives;
    public int LivesMax;
    public int LivesLeft;
    public ACRank.RankType Rank;

    public float DeterminationImmunityPercentage;
    public int SecondsUntilDeterminationImmunityEnds;
    /// <summary>
    /// Returns DeterminationImmunityPercentage, paired with a fixed maximum of 1 and zero
    /// regeneration, so a consumer reading it like Health over HealthMax gets a fraction of 1.
    /// </summary>
    public float DetImmunity
    {
        get { return DeterminationImmunityPercentage; }
    }

    public float DetImmunityMax
    {
        get { return 1f; }
    }

    public float DetImmunityReg
    {
        get { return 0f; }
    }

    public float DetImmunityTime
    {
        // Converts the whole seconds remaining to float; no countdown happens here.
        get { return SecondsUntilDeterminationImmunityEnds; }
    }

    public float DetInCharacterView;

    public string Pet;

    public bool IsInSameParty;

    public bool IsNpc;

    public List<int> IncomingEntityIdLinks;
    public List<int> OutgoingEntityIdLinks;
    public List<string> IncomingEntityIdLinkAssets;
    public List<string> OutgoingEntityIdLinkAssets;

    public int ThirstStartGameTime;
    public int ThirstUntilGameTime;
}
