// Stand-in for XNA/MonoGame's API (Microsoft.Xna.Framework.Media): the project imports this namespace
// but uses none of its types, so it only has to exist.
namespace Microsoft.Xna.Framework.Media
{
    internal static class NamespacePlaceholder
    {
    }
}
