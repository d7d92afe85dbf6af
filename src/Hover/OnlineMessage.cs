namespace Hover
{
    /// <summary>
    /// A news line from the highscore server's stats reply, made from its five tab-separated fields.
    /// </summary>
    class OnlineMessage
    {
        public string Title;
        public string Message;
        public string Link;

        public OnlineMessage(string id, string date, string title, string message, string link)
        {
            Title = title;
            Message = message;
            Link = link;
        }
    }
}
