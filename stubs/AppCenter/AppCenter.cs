// Stand-in for Microsoft.AppCenter: AppCenter.Start remembers which services were started; there is no
// App Center service here, so nothing is sent. Starting Crashes makes it watch for crashes.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        static readonly HashSet<Type> started = new HashSet<Type>();

        public static void Start(string appSecret, params Type[] services)
        {
            lock (started)
            {
                foreach (Type service in services ?? Array.Empty<Type>())
                    started.Add(service);
            }
            if (Array.IndexOf(services ?? Array.Empty<Type>(), typeof(Crashes.Crashes)) >= 0)
                Crashes.Crashes.Start();
        }

        internal static bool IsStarted(Type service)
        {
            lock (started)
            {
                return started.Contains(service);
            }
        }
    }
}
