/*
 * Declares checking SMS capability and sending an SMS described by Sms_VM asynchronously.
 */
using System.Threading.Tasks;
namespace lordaLix.RT
{
    public interface ISMSController
    {
        Task SendSMS_Intent(Sms_VM options);
        bool CanSendSms();
    }
}
