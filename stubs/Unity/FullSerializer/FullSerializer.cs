// Stand-in for the FullSerializer package: src only has `using FullSerializer;`, so the namespace
// exists with one internal marker type and nothing else.
namespace FullSerializer
{
    internal static class NamespaceMarker { }
}
