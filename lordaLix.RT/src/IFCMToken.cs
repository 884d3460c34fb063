/*
 * Declares an asynchronous call to obtain the FCM token, returning no value.
 */
using System.Threading.Tasks;

namespace lordaLix.RT
{
    public interface IFCMToken
    {
        Task Get_FCM_Token();
    }
}
