namespace RalraNex.Entities
{
    /// <summary>
    /// One notification of the notification centre, as the notifications address serves it.
    /// </summary>
    public class Notification
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public string Message { get; set; }

        public string Date { get; set; }
    }
}
