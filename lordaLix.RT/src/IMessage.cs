/*
 * Declares a message collection that can be cleared, appended to with code, description, source,
 * corrective action and severity, counted and rendered as an array.
 */
namespace lordaLix.RT
{
    public interface IMessage
    {
        void ClearMessages();
        void Add(string sMessageCode, string MsgDesc, string bsErrorSource, string MsgCorrectiveAction, string MsgSeverity);
        int GetNumMessages();
        Message[] RenderMessages();
    }
}
