namespace TalGame.Common
{
    /// <summary>
    /// Return codes of the game server's operation responses (OperationResponse.ReturnCode) that
    /// the client tests for. Any other code is an error the response's DebugMessage describes.
    /// </summary>
    public enum ReturnCode : short
    {
        OK = 0,
        /// <summary>The same code as OK.</summary>
        Success = OK,
    }
}
