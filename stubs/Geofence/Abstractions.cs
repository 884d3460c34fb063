// Stand-in for Xam.Plugin.Geofence: the namespaces Geofence.Plugin and Geofence.Plugin.Abstractions.
namespace Geofence.Plugin.Abstractions { internal static class NamespaceMarker { } }
