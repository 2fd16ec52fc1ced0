namespace Raldalio.Core.Roster;

/// <summary>
/// The sentence a planned end's reason writes into a cancelled day's shift note, named once so every
/// place that writes or reads it back uses the same words.
/// </summary>
public static class ClientCancelWords
{
    /// <summary>The start every cancel note shares.</summary>
    public const string Prefix = "Cancelled: ";

    /// <summary>The fallback for a planned end with no reason kind.</summary>
    public const string NotAvailable = Prefix + "support worker not available";

    /// <summary>
    /// Every value that is not named, and a null reason, falls back to NotAvailable, so a new
    /// OpenReason still writes a note. Each text must start with Prefix, or Why cuts the wrong
    /// characters: "Cancelled: support worker on leave" gives "support worker on leave".
    /// </summary>
    public static string Of(OpenReason? reason) => reason switch
    {
        OpenReason.WorkerRemoved or OpenReason.Handover => NotAvailable,
        OpenReason.Leave => Prefix + "support worker on leave",
        OpenReason.CannotCome => Prefix + "support worker cannot come",
        OpenReason.NoShow => Prefix + "support worker did not come",
        OpenReason.Termination => Prefix + "support worker has left",
        OpenReason.ClientAsked => Prefix + "a different support worker was asked for",
        _ => NotAvailable,
    };

    /// <summary>The reason by itself, without the prefix.</summary>
    public static string Why(OpenReason? reason) => Of(reason)[Prefix.Length..];
}
