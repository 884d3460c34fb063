/*
 * Declares one asynchronous app-update operation for a platform implementation to supply.
 */
using System.Threading.Tasks;

namespace lordaLix.RT
{
    public interface IAppUpdate
    {
        Task AppUpdate();
    }
} 
