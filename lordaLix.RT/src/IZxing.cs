/*
 * Declares one parameterless void method, DSBarcode, for a platform implementation to supply.
 */
namespace lordaLix.RT
{
    public interface IZxing
    {
        void DSBarcode();
    }
}
