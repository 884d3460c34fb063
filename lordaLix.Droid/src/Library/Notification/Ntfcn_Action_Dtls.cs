namespace lordaLix.RT.Library.Notification
{
    /// <summary>
    /// Details of a notification action. DSFCMHelper only creates one; nothing reads or writes
    /// its fields, so it has none.
    /// </summary>
    public class Ntfcn_Action_Dtls
    {
    }
}
