/*
 * Event arguments carrying one string item, set in the constructor and read-only outside the
 * class.
 */
using System;

namespace lordaLix.Forms.Library.CustomControls
{
    public class PredictEventArgs : EventArgs
    {
        public string Item { get; private set; }

        public PredictEventArgs(string item)
        {
            Item = item;
        }
    }
}
