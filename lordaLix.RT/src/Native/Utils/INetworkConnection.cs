namespace lordaLix.RT.Native.Utils
{
    /// <summary>
    /// Interface to belleNo to handle network connections and bandwidth.
    /// </summary>
    public interface INetworkConnection
    {
        /// <summary>
        /// Reports whether a network connection is available.
        /// </summary>
        bool CheckConnectivity();
        bool CheckBandwidth();
    }
}
