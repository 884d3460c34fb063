using System;
using System.IO;
using System.Linq;
using System.Reflection;
using lordaLix.Host;

namespace lordaLix.Tests.SignIn
{
    /// <summary>The program as it joins itself (the host's Phone), started with the network reported up or down.</summary>
    static class SignInPhone
    {
        public static string NewDataDir()
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "signin-data", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static Phone Start(string data, out string screen, bool network = true)
        {
            Environment.SetEnvironmentVariable("LORDALIX_GPS_FIX", "12.97,77.59");
            Environment.SetEnvironmentVariable("LORDALIX_NETWORK", network ? "wifi" : "none");
            // A phone starts the app in a new process, with the web page's query at its initial value; these phones
            // share this process, where the sign-in before has appended to it.
            lordaLix.UI.App.SenchaQuery_Params = "?";
            // Nor has it the component databases that an earlier phone opened.
            lordaLix.RT.Library.AppDBConnectionFactory.RemoveAllConnections();
            var phone = new Phone();
            screen = phone.Start(data, typeof(lordaLix.Droid.SplashActivity).Assembly);
            // Nor the user context that the favourites' view models read once per process: it is this start's.
            foreach (var type in new[] { typeof(lordaLix.Forms.Library.Fav_Act_VM), typeof(lordaLix.Forms.Library.Fav_Act_Details) })
                type.GetField("context", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, lordaLix.RT.AppManager.GetAppManager().GetUserContext());
            // The network service registers its receiver once per process: here it was made for an earlier phone.
            if (!phone.Device.Receivers.Any(r => r.Filter.HasAction(Android.Net.ConnectivityManager.ConnectivityAction)))
                lordaLix.Droid.Library.DSNetworkConnection.RegisterNetworkChanges();
            // A store update offered at the start (the version differs from the last one used) is postponed.
            while (screen.Contains("answer: OK | LATER"))
                screen = phone.Execute("answer LATER");
            return phone;
        }

        /// <summary>Adds a server entry with this base URL and taps it; returns the screen after the tap.</summary>
        public static string AddServerAndTap(Phone phone, string baseUrl)
        {
            phone.Execute("tap btnNew");
            phone.Execute("type txtName Local");
            phone.Execute("type txtUrl " + baseUrl);
            phone.Execute("tap btnSave");
            return phone.Execute("pick 1");
        }

        public static void Reset() => Environment.SetEnvironmentVariable("LORDALIX_NETWORK", null);
    }
}
