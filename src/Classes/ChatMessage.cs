/*
 * Declares a chat message class that has no members.
 */
namespace PABHtml.Classes
{
    public class ChatMessage
    {
    }
}
