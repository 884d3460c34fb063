using Android.App;
using Android.Content;
using Android.Widget;
using System.Threading.Tasks;

namespace lordaLix.RT
{
    /// <summary>
    /// Interface to belleNo to handle Keyguard authentication like PIN, Pattern and Password.
    /// </summary>
    public interface IKeygaurdManager
    {
        /// <summary>
        /// To initialize the Keyguard manager/service
        /// </summary>
        void Init();

        /// <summary>
        /// To launch in-built android keyguard activity via intent
        /// </summary>
        /// <returns></returns>
        Task ShowPasscode();

        /// <summary>
        /// To check if device is secured or not.
        /// </summary>
        /// <returns></returns>
        bool IsDeviceSecured();
    }
}
