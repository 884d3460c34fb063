namespace lordaLix.RT.Native.Utils
{
    /// <summary>
    /// Interface to belleNo to handle text to speech.
    /// </summary>
    public interface ITextToSpeech
    {
        /// <summary>
        /// To enable speaking a text.
        /// </summary>
        /// <param name="text">text to speak</param>
        void Speak(string text);
    }
}
