// Stand-in for Mono.Android: namespaces that the project's code imports; each holds what the code uses of it.
namespace Android.OS { internal static class NamespaceMarker { } }
namespace Android.Widget { internal static class NamespaceMarker { } }
namespace Java.Security { internal static class NamespaceMarker { } }
namespace Java.Security.Spec { internal static class NamespaceMarker { } }
namespace Javax.Crypto.Spec { internal static class NamespaceMarker { } }
namespace Xamarin.Android.Net { internal static class NamespaceMarker { } }
