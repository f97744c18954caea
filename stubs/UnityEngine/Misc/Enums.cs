// Part of the engine stand-in: small UnityEngine types shared by the core and the rest
// (SendMessageOptions for SendMessage, Space for Transform.Translate/Rotate, TextAnchor for text
// alignment, UnityException).
namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public enum Space
    {
        World = 0,
        Self = 1
    }

    /// <summary>Where text sits in its box (UI Text, TextMesh, layout groups).</summary>
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public class UnityException : System.Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }
}
