/*
 * Declares asynchronous FCM initialization and removal of a notification by message number.
 */
using System.Threading.Tasks;

namespace lordaLix.RT
{
    public interface IFCMHelper
    {
        Task FCMInit();
        void RemoveNotification(string msgno);
    }
}
