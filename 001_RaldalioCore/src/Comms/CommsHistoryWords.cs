/*
 * Builds the line a sent message shows in a person's history, and says which statuses appear there
 * at all.
 */
namespace Raldalio.Core.Comms;

/// How a sent message reads in someone's history.
public static class CommsHistoryWords
{
    public const string Where = "Mail merge";

    public static string What(string letter, CommsChannel channel, string name, string? relationship,
                              CommsMessageStatus status)
    {
        // A blank or "Client" relationship shows the bare name; otherwise name N with relationship
        // "Parent" reads "N (Parent)".
        var who = string.IsNullOrWhiteSpace(relationship) || relationship == "Client"
            ? name
            : name + " (" + relationship + ")";
        // Every channel other than SMS reads as "emailed".
        var how = channel == CommsChannel.Sms ? "texted" : "emailed";
        // Statuses not listed add no ending, so the line stops after the recipient.
        var outcome = status switch
        {
            CommsMessageStatus.Delivered => ", delivered",
            CommsMessageStatus.Queued => ", waiting to go",
            CommsMessageStatus.SharedCopy => ", one copy with someone at the same address",
            CommsMessageStatus.Bounced or CommsMessageStatus.Complained or CommsMessageStatus.Failed => ", not delivered",
            _ => "",
        };
        return $"{letter} {how} to {who}{outcome}";
    }

    public static bool Shows(CommsMessageStatus status)
        => status is not (CommsMessageStatus.Skipped or CommsMessageStatus.Cancelled);
}
