namespace Garvirix
{
    /// <summary>
    /// A MessagingCenter token (see App.Messaging): only its identity matters, so it has no members.
    /// </summary>
    public class Messaging
    {
    }
}
