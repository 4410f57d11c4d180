// Stand-in for FormsToolkit's message payloads (alert, question, choice); the FormsToolkit package
// is not served here. Plain data holders written from what the app sets and reads.
using System;

namespace FormsToolkit
{
    public class MessagingServiceAlert
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Cancel { get; set; }
        public Action OnCompleted { get; set; }
    }

    public class MessagingServiceQuestion
    {
        public string Title { get; set; }
        public string Question { get; set; }
        public string Positive { get; set; }
        public string Negative { get; set; }
        public Action<bool> OnCompleted { get; set; }
    }

    public class MessagingServiceChoice
    {
        public string Title { get; set; }
        public string[] Items { get; set; }
        public string Cancel { get; set; }
        public string Destruction { get; set; }
        public Action<string> OnCompleted { get; set; }
    }
}
