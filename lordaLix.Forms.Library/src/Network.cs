/*
 * Reports connectivity by asking the platform INetworkConnection service, resolved through
 * DependencyService, to run CheckConnectivity. Exceptions pass through to the caller.
 */
using System;
using Xamarin.Forms;
using lordaLix.RT.Native.Utils;
using lordaLix.RT;

namespace lordaLix.Forms.Library
{
    public class Network
    {
        public Network()
        {
        }
        public static bool HasConnectivity()
        {
            try
            {
                return DependencyService.Get<INetworkConnection>().CheckConnectivity();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
