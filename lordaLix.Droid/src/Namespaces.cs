// Namespaces that the Droid files import but that hold no type of their own. A type in each keeps
// the namespace present for the files that import it.

namespace lordaLix.Models
{
    internal static class NamespaceMarker { }
}
