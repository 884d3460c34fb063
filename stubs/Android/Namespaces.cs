// Stand-in for Mono.Android: namespaces that the project's code imports but uses nothing of; each holds one marker.
namespace Android.Icu.Text { public abstract class CaseMap : Java.Lang.Object { } }
namespace Android.Renderscripts { internal static class NamespaceMarker { } }
namespace Android.Text.Style { internal static class NamespaceMarker { } }
namespace Org.Json { internal static class NamespaceMarker { } }
namespace Java.Net { internal static class NamespaceMarker { } }
namespace Java.Security.Cert { internal static class NamespaceMarker { } }
namespace Java.Security.Spec { internal static class NamespaceMarker { } }
namespace Java.Util.Functions { internal static class NamespaceMarker { } }
namespace Javax.Crypto.Spec { internal static class NamespaceMarker { } }
namespace Javax.Net.Ssl { internal static class NamespaceMarker { } }
namespace Xamarin.Android.Net { internal static class NamespaceMarker { } }
