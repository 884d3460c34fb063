/*
 * Raises ConnectionChanged for connectivity-change broadcasts and ignores every other action.
 */
using Android.App;
using Android.Content;
using Android.Runtime;

namespace lordaLix.Droid.Library.Utils
{
    [BroadcastReceiver(Enabled = true, Label = "Network Broadcast Receiver")]
    [Preserve(AllMembers = true)]
    public class NetworkBoardcastReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Set by whoever registers the receiver; while it is null, matching broadcasts are
        /// ignored.
        /// </summary>
        public System.Action ConnectionChanged;
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action != "android.net.conn.CONNECTIVITY_CHANGE")
                return;
            ConnectionChanged?.Invoke();
        }
    }
}
