namespace lordaLix.RT.Native.Utils
{
    /// <summary>
    /// Interface to belleNo to handle calls.
    /// </summary>
    public interface IPhoneCall
    {

        /// <summary>
        /// To make a phone call.
        /// </summary>
        /// <param name="number"></param>
        void MakeCall(string number);
    }
}
