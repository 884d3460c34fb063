// Stand-in for Mono.Android: Android.Net (Uri, connectivity) and Android.Net.Wifi.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Net
{
    /// <summary>An immutable URI reference, parsed as android.net.Uri does (scheme, path segments, query).</summary>
    public abstract class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        public abstract string Scheme { get; }
        public abstract string Authority { get; }
        public abstract string Path { get; }
        public abstract string Query { get; }
        public abstract string Fragment { get; }

        public string Host => Authority?.Split('@').Last().Split(':')[0];

        public IList<string> PathSegments => (Path ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(System.Uri.UnescapeDataString).ToList();

        public string LastPathSegment => PathSegments.LastOrDefault();

        public static Uri Parse(string uriString) => new StringUri(uriString);

        /// <summary>
        /// The path is joined unencoded, so ToString keeps characters such as spaces, while
        /// Android's fromFile encodes them.
        /// </summary>
        public static Uri FromFile(Java.IO.File file) => new StringUri("file://" + file.AbsolutePath);

        sealed class StringUri : Uri
        {
            readonly string text;
            readonly string scheme;
            readonly string authority;
            readonly string path;
            readonly string query;
            readonly string fragment;

            public StringUri(string text)
            {
                // A null string throws ArgumentNullException here, where Android's Uri.parse
                // throws NullPointerException.
                this.text = text ?? throw new ArgumentNullException("uriString");
                string rest = text;
                int hash = rest.IndexOf('#');
                if (hash >= 0) { fragment = rest.Substring(hash + 1); rest = rest.Substring(0, hash); }
                int colon = rest.IndexOf(':');
                int firstSep = rest.IndexOfAny(new[] { '/', '?' });
                if (colon > 0 && (firstSep < 0 || colon < firstSep)) { scheme = rest.Substring(0, colon); rest = rest.Substring(colon + 1); }
                int q = rest.IndexOf('?');
                if (q >= 0) { query = rest.Substring(q + 1); rest = rest.Substring(0, q); }
                if (rest.StartsWith("//"))
                {
                    int slash = rest.IndexOf('/', 2);
                    authority = slash < 0 ? rest.Substring(2) : rest.Substring(2, slash - 2);
                    rest = slash < 0 ? string.Empty : rest.Substring(slash);
                }
                path = rest;
            }

            public override string Scheme => scheme;
            public override string Authority => authority;
            public override string Path => path;
            public override string Query => query;
            public override string Fragment => fragment;
            public override string ToString() => text;
        }
    }

    public enum ConnectivityType
    {
        Ethernet = 9,
        Mobile = 0,
        Wifi = 1,
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public NetworkInfo(ConnectivityType type, bool isConnected)
        {
            Type = type;
            IsConnected = isConnected;
        }

        public ConnectivityType Type { get; }
        public bool IsConnected { get; }
        public bool IsAvailable => IsConnected;
        public string TypeName => Type.ToString().ToUpperInvariant();
        public string SubtypeName { get; set; } = string.Empty;
    }

    public sealed class Network : Java.Lang.Object
    {
    }

    public class NetworkCapabilities : Java.Lang.Object
    {
        public int LinkDownstreamBandwidthKbps { get; set; }
        public int LinkUpstreamBandwidthKbps { get; set; }
    }

    /// <summary>Reports the host's network: connected while any host interface is up (other than loopback). The setting
    /// LORDALIX_NETWORK (environment) overrides it: "none" reports the network down, any other value (e.g. "wifi") up.</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";

        static bool HostConnected()
        {
            string setting = System.Environment.GetEnvironmentVariable("LORDALIX_NETWORK");
            if (!string.IsNullOrEmpty(setting))
                return !string.Equals(setting, "none", System.StringComparison.OrdinalIgnoreCase);
            foreach (var ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                if (ni.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && ni.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                    return true;
            return false;
        }

        /// <summary>
        /// Reports a connected Wi-Fi network whenever the host is up, whatever the host's real link
        /// type.
        /// </summary>
        public virtual NetworkInfo ActiveNetworkInfo => HostConnected() ? new NetworkInfo(ConnectivityType.Wifi, true) : null;

        public virtual Network ActiveNetwork => HostConnected() ? new Network() : null;

        public virtual NetworkInfo[] GetAllNetworkInfo()
        {
            NetworkInfo active = ActiveNetworkInfo;
            return active == null ? new NetworkInfo[0] : new[] { active };
        }

        /// <summary>
        /// Bandwidths stay zero unless set, unlike Android, which reports the link's estimates.
        /// </summary>
        public virtual NetworkCapabilities GetNetworkCapabilities(Network network) => network == null ? null : new NetworkCapabilities();
    }
}

namespace Android.Net.Wifi
{
    public class WifiManager : Java.Lang.Object
    {
        /// <summary>
        /// Always true here; Android's value follows the Wi-Fi switch.
        /// </summary>
        public virtual bool IsWifiEnabled => true;
    }
}
