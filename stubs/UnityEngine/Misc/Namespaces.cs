// Part of the engine stand-in: the UnityEngine namespaces the client imports with `using` but takes
// no type from (Assertions, Networking, SocialPlatforms, U2D). A namespace exists in a compiled
// assembly only if it holds a type, so each holds one internal marker.
namespace UnityEngine.Assertions
{
    internal static class NamespaceMarker
    {
    }
}

namespace UnityEngine.Networking
{
    internal static class NamespaceMarker
    {
    }
}

namespace UnityEngine.SocialPlatforms
{
    internal static class NamespaceMarker
    {
    }
}

namespace UnityEngine.U2D
{
    internal static class NamespaceMarker
    {
    }
}
