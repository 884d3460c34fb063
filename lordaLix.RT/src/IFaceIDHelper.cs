using System.Threading.Tasks;

namespace lordaLix.RT
{
    /// <summary>
    /// Contract for the device's biometric (face or fingerprint) prompt; the two arguments are the
    /// platform's string resource ids for the prompt text and its cancel button. True when the
    /// user authenticated.
    /// </summary>
    public interface IFaceIDHelper
    {
        Task<bool> DoFaceID(int titleResId, int cancelResId);
    }
}
