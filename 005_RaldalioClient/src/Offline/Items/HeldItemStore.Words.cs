/*
 * Collects, as string constants nested in HeldItemStore, the sentences given back when held work
 * is refused, cannot be kept or cannot be read. Because they are const, each value is copied into
 * the code that uses it when that code is compiled, so another assembly sees changed text only
 * after it is rebuilt.
 */
namespace Raldalio.Client.Offline.Items;

public sealed partial class HeldItemStore
{
    /// <summary>The words given back to a hand.</summary>
    public static class Words
    {
        /// <summary>The reason when the account to keep it for cannot be named.</summary>
        public const string NotAnAccount = "There is no account to keep it for.";

        /// <summary>
        /// Every text is a finished sentence with no placeholders, so it can be shown as it stands.
        /// </summary>
        public const string NoKey = "An Add with no key is not kept, because it could not be sent safely.";
        public const string NotUtc = "The time it was written is not a UTC time.";
        public const string NoSubject = "It does not say whom the note is about.";
        public const string NoAuthor = "It does not say who wrote it.";
        public const string NoSummary = "It does not say whose record it is.";
        public const string Busy = "Held work is being written by another window. Try again.";
        public const string NoLocalKey = "This computer's key for held work could not be read.";
        public const string NoNamingKey = "This computer's key for naming held work could not be read.";
        public const string OtherWords = "A different note is already kept under this key.";
        public const string Full = "No more held work can be kept on this computer.";
        public const string NotSealed = "It could not be sealed.";

        public const string Unreadable = "It was not in a form this build reads.";

        /// <summary>
        /// These three concern journal entries, which are matched by request id rather than by a
        /// note's key.
        /// </summary>
        public const string NoClient = "It does not say whose goal the entry is on.";
        public const string NoRequest = "An entry with no request id is not kept, because it could not be sent safely.";
        public const string OtherEntry = "A different journal entry is already kept under this request.";

        public const string TooLarge = "The photos are too large to keep with this entry. Take fewer, or smaller ones.";

        /// <summary>
        /// AccountFull waits on sending what is queued, while NoRoom concerns this entry's own
        /// size.
        /// </summary>
        public const string AccountFull = "Nothing more can be kept until what is waiting has been sent.";
        public const string NoRoom = "There is not enough room left to keep this entry.";
    }
}
