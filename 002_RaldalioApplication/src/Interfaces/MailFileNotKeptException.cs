namespace Raldalio.Application.Interfaces;

// Raised when a mailed file could not be stored.
public sealed class MailFileNotKeptException : Exception
{
    /// <summary>
    /// The message is fixed and carries no file detail, so callers can show it to the user as it
    /// stands.
    /// </summary>
    public MailFileNotKeptException()
        : base("The file could not be kept. Try again.")
    {
    }
}
