/*
 * Toggles a SignatureView's bImg flag. LoadImage sets it to false if it was true, and to true
 * otherwise. Any exception is rethrown to the caller.
 */
using System;
using Xamarin.Forms;
using lordaLix.RT;
using lordaLix.RT.Native.Utils;
using lordaLix.Forms.Library.CustomControls;
using Newtonsoft.Json;
using lordaLix.RT.Library;

namespace lordaLix.Forms.Library
{
    public class NativeAccess
    {
        public NativeAccess()
        {
        }

        public void LoadImage(SignatureView view)
        {
            try
            {
                if (view.bImg) view.bImg = false; else view.bImg = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }

}
