/*
 * Enumerates back-button modes, with explicit values 0 through 3 for each mode.
 */
namespace lordaLix.RT
{
    public enum BackButtonConfig
    {
        WEB = 0,
        NATIVE = 1,
        ENABLE = 2,
        LOGOUT_APPLICATION = 3
    }
}
