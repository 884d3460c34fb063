/*
 * Declares asynchronous reads of the current location and whether it is mocked.
 */
using System.Threading.Tasks;

namespace lordaLix.RT
{
    public interface IGeoTracker
    {
        Task<Location_VM> GetLocationAsync();
        Task<bool> IsMock();
    }
}
