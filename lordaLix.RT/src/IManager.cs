/*
 * Declares access to a user Context and the base URL for images.
 */
namespace lordaLix.RT
{
    public interface IManager
    {
        Context GetUserContext();
        string ImageBaseURL();
    }
}
