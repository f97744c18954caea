namespace TalGameCommon.Data
{
    /// <summary>
    /// What using an entity does, as the server reports it per entity; the client chooses the
    /// cursor and the selection marker by it.
    /// </summary>
    public enum InteractionType
    {
        /// <summary>No interaction is known (yet) for the entity.</summary>
        None = 0,
        /// <summary>The server reported that the entity cannot be interacted with.</summary>
        NOTHING,
        Use,
        Selection,
        InstaSelection,
        Dialog,
        Trade,
        Loot,
        Open,
        Vendor,
        Craft,
    }
}
