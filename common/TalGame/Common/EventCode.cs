namespace TalGame.Common
{
    /// <summary>
    /// The events the game server sends on its own (the event code byte of a Photon event).
    /// </summary>
    public enum EventCode : byte
    {
        // bodies and movement
        AssignBody = 1,
        SpawnBody = 2,
        UpdateBody = 3,
        UpdateCore = 4,
        UpdateCoreDelta = 5,
        UpdateEffects = 6,
        InputAck = 7,
        DespawnEntity = 8,
        EntitySwitchAnimState = 9,

        // time
        TimeUpdate = 10,
        TimeUpdateEx = 11,
        TimeStatus = 12,

        // other entities
        InsanceProjectile = 20,
        UpdateProjectile = 21,
        InstanceStatic = 22,
        Interaction = 23,

        // item containers
        OpenItemContainer = 30,
        CloseItemContainer = 31,
        AddItemToItemContainer = 32,
        RemoveItemFromItemContainer = 33,
        UpdateItem = 34,
        ItemMoveCommand = 35,

        // map markers
        MapMarkerCreate = 40,
        MapMarkerUpdate = 41,
        MapMarkerDestroy = 42,

        // messages
        GameEvent = 50,
        Chat = 51,
        CommandOutput = 52,
        AdminMessage = 53,
    }
}
