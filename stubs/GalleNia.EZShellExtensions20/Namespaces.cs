// Stand-in for GalleNia.EZShellExtensions20: 020 imports these namespaces and uses none of their
// types; the holders keep the namespaces there.
namespace GalleNia.EZShellExtensions20
{
    internal static class NamespaceHolder
    {
    }
}

namespace GalleNia.EZShellExtensions20.ListView
{
    internal static class NamespaceHolder
    {
    }
}

namespace GalleNia.EZShellExtensions20.Win32
{
    internal static class NamespaceHolder
    {
    }
}
