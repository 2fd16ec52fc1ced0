namespace Raldalio.Client;

/// <summary>
/// Sentences the client says itself when the server's answer gives it none, grouped by where
/// they are shown.
/// </summary>
public static class Messages
{
    public static class Search
    {
        public static string SearchNotCompleted() => "The search did not complete. Try again in a moment.";
    }

    public static class Delivery
    {
        /// <summary>The server answered, and the answer could not be read.</summary>
        public static string AnswerFailed() => "Raldalio answered, but its answer could not be read.";

        /// <summary>No answer came back that says what became of what was sent.</summary>
        public static string AnswerMissed() => "Raldalio did not say what became of what was sent.";
    }

    public static class Settings
    {
        /// <summary>The server no longer keeps the receipts of sends from before the time given.</summary>
        public static string ReplayRetiredNoticeOne(string when) =>
            $"Raldalio no longer keeps a record of what was sent before {when}. Check those changes by hand.";
    }
}
