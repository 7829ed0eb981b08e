// Stand-in for TextMesh Pro's TMPro namespace (package not available here); src only imports the namespace.
namespace TMPro
{
    internal static class TMProNamespaceMarker
    {
    }
}
