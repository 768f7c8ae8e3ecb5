// Stand-in for GalleNia.EZNamespaceExtensions: 020 imports the library's Common namespace and uses
// none of its types; this keeps the namespace there.
namespace GalleNia.EZNamespaceExtensions.Common
{
    internal static class NamespaceHolder
    {
    }
}
