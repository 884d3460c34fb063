/*
 * Declares three void connection methods: default, offline and system SQLite.
 */
namespace lordaLix.RT
{
    public interface ISqliteConnection
    {
        void GetConnection();
        void GetOfflineConnection();
        void GetSystemConnection();
        
    }
}
