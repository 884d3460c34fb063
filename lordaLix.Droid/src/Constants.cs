namespace lordaLix.Droid
{
    /// <summary>
    /// Operation names the Android head hands to the page model.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Background sync after a biometric unlock: the queued requests are posted with their
        /// uploads.
        /// </summary>
        public const string API_OPERATION_SYNC_DATA_COMPLETE_WITH_UPLOADS = "SYNC_DATA_COMPLETE_WITH_UPLOADS";
    }
}
