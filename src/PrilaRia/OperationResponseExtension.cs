using ExitGames.Client.Photon;
using TalGame.Common;

namespace PrilaRia
{
    public static class OperationResponseExtension
    {
        /// <summary>
        /// Key of the serialized payload of an operation response.
        /// </summary>
        public const byte PayloadKey = 127;

        /// <summary>
        /// Whether the response carries the return code code.
        /// </summary>
        public static bool Returns(this OperationResponse response, ReturnCode code)
        {
            return response.ReturnCode == (short)code;
        }

        /// <summary>
        /// The response's payload (the protobuf bytes under key 127) as a T. A missing payload
        /// throws ArgumentNullException.
        /// </summary>
        public static T Payload<T>(this OperationResponse response)
        {
            object payload;
            response.Parameters.TryGetValue(PayloadKey, out payload);
            return TalGameCommon.Data.Data.Deserialize<T>(payload as byte[]);
        }
    }
}
