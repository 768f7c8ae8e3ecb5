// Stand-in for GalleNia.EZShellExtensions: 020 imports this namespace and uses none of its types;
// the holder keeps the namespace there.
namespace GalleNia.EZShellExtensions.Globals
{
    internal static class NamespaceHolder
    {
    }
}
