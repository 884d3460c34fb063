namespace lordaLix.RT.Native.Utils
{
    /// <summary>
    /// Interface to belleNo to get culture information like code, datetime format, language, currency.
    /// </summary>
    public interface ILocalize
    {
        /// <summary>
        /// Returns the device's current culture.
        /// </summary>
        System.Globalization.CultureInfo GetCurrentCultureInfo();
    }
}
