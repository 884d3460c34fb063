/*
 * Declares starting and stopping NFC and processing an incoming intent passed as object.
 */
namespace lordaLix.RT
{
    public interface INFCHelper
    {
        void StartNFC();
        void StopNFC();
        void ProcessIntent(object intent);

    }
}
