// Stand-in for Microsoft.AppCenter.Analytics: enabled once AppCenter.Start has started it; no event is sent.
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static Task<bool> IsEnabledAsync() => Task.FromResult(AppCenter.IsStarted(typeof(Analytics)));
    }
}
