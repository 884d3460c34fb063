/*
 * Declares a single cache-clearing operation for a platform implementation to supply.
 */
namespace lordaLix.RT
{
    public interface IClearcache
    {
        void clearcache();
    }
}
