using UnityEngine;
using TalGameCommon.Data;
using PrilaRia;

/// <summary>
/// Keeps track of the latest client calling event
/// and whether it is still valid for a given entity
/// </summary>
public class DataServiceClientCalling : UKUnitySingletonManuallyCreated<DataServiceClientCalling>
{
    /// <summary>
    /// Used to determine how long a calling should take
    /// If we take too long, this message should time out
    /// </summary>
    public float CallingTimeout = 30f;

    /// <summary>
    /// Keeps track of a calling with a valid until time assigned
    /// This is first set when a calling request is made from an entity and should
    /// be treated as stale after the timeout
    /// </summary>
    private struct Info
    {
        public ClientCallingEvent Calling;
        public float ValidUntilLocalTime;
    }

    private Info activeCalling;

    /// <summary>
    /// Adds the listeners we need to keep the calling list updated
    /// </summary>
    void Start()
    {
        UKMessenger.AddListener<PrilaRia.GameState>("state.enter", base.gameObject, delegate(PrilaRia.GameState gameState) 
        {
            if (gameState == PrilaRia.GameState.InGame)
            {
                // Entering the game drops any calling kept from before.
                Clear();
            }
        });

        UKMessenger.AddListener<ClientCallingEvent>("clientCalling", base.gameObject, callingEvent =>
        {
            // Expiry is measured in Time.time. With CallingTimeout 30, an event at 12.5 s stays
            // valid through 42.5 s.
            activeCalling = new Info()
            {
                Calling = callingEvent,
                ValidUntilLocalTime = Time.time + CallingTimeout
            };
        });
    }

    /// <summary>
    /// cheks the calling list to see if the specified entity is calling us
    /// We also make sure the calling is valid and not timed out before returning a result
    /// </summary>
    public bool IsCalled(int entityId)
    {
        // Only the latest calling is held, so a newer event replaces the earlier one whatever its
        // entity. A match counts only until its expiry time passes.
        return activeCalling.Calling.EntityId == entityId && activeCalling.ValidUntilLocalTime >= Time.time;
    }

    public void Clear()
    {
        // Resetting the expiry to 0 makes IsCalled false for every entity once any game time has
        // passed.
        activeCalling.Calling.EntityId = 0;
        activeCalling.ValidUntilLocalTime = 0;
    }
} // DataServiceClientCalling
