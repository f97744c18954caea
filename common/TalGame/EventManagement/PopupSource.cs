namespace TalGame.EventManagement
{
    /// <summary>
    /// What opened a server popup; the client sends it back with the answer so the server can hand
    /// the answer to the right owner.
    /// </summary>
    public enum PopupSource : byte
    {
        None = 0,
        Script = 1,
        Item = 2,
        System = 3,
    }
}
