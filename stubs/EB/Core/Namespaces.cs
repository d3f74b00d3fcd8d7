// Replacement for the studio's EB framework: namespaces the game imports but takes no names from.
namespace EB.UI
{
    internal static class NamespaceMarker
    {
    }
}

namespace EB.Localization
{
    internal static class NamespaceMarker
    {
    }
}

namespace EB.Analytics
{
    internal static class NamespaceMarker
    {
    }
}
