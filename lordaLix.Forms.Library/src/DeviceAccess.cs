/*
 * Starts a phone call by opening a tel: URI for the given number through Device.OpenUri. A null or
 * empty number raises an exception with the message "Phone No. Cannot Be Blank!", which is
 * rethrown to the caller.
 */
using System;
using Xamarin.Forms;

namespace lordaLix.Forms.Library
{
    public class DeviceAccess
    {
        public static void MakeCall(string PhoneNo)
        {
            try
            {
                if (!String.IsNullOrEmpty(PhoneNo))
                { Device.OpenUri(new Uri("tel:" + PhoneNo)); }
                else
                {
                    throw new Exception("Phone No. Cannot Be Blank!");
                }

                } catch (Exception ex)
                {

                    throw ex;
                }

            }
    }
}
