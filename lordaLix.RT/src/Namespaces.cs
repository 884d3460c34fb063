// Namespaces that the project's files import but that hold no type of their own yet. A type in
// each keeps the namespace present in lordaLix.RT for the other parts that import it.

namespace Jalvivex.Shared.Utils
{
    internal static class NamespaceMarker { }
}

namespace lordaLix.RT.Library.Security
{
    internal static class NamespaceMarker { }
}

namespace lordaLix.RT.Library.Notification
{
    internal static class NamespaceMarker { }
}

namespace lordaLix.RT.Library.LocalModels
{
    internal static class NamespaceMarker { }
}

namespace lordaLix.RT.Library.Helpers
{
    internal static class NamespaceMarker { }
}

namespace lordaLix.RT.Library.Model
{
    internal static class NamespaceMarker { }
}

namespace lordaLix.RT.Native.Distribution
{
    internal static class NamespaceMarker { }
}
