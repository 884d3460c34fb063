namespace lordaLix.RT.Native.Utils
{
    /// <summary>
    /// Interface to belleNo to handle ai-service calls.
    /// </summary>
    public interface IAiSeviceCall
    {
        /// <summary>
        /// Raises an AI service event with the text and a question.
        /// </summary>
        void CallEvent(string text,string Question);
    }
}
