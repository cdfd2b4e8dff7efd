namespace DorteLix
{
    /// <summary>
    /// One chat message; MainWindow keeps a list of them for the chat.
    /// </summary>
    public class chat
    {
    }
}
