using System.Globalization;
using Raldalio.Core.Entities.Tenant;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Comms;

/// The cross-field rules for communications, as pure functions so the API and its tests share them.
public static class CommsRules
{
    /// <summary>
    /// Also the first of the swatches, so the default colour is always one that can be picked.
    /// </summary>
    public const string DefaultAccent = "#0f5c63";

    public static readonly string[] Swatches =
        [CommsRules.DefaultAccent, "#1f3a68", "#7a1f3d", "#2f6b2a", "#3a3a3a"];

    public static readonly string[] LogoTypes = ["image/png", "image/jpeg", "image/svg+xml"];
    public static readonly string[] SignatureTypes = ["image/png", "image/jpeg"];
    public static readonly string[] ImageTypes = ["image/png", "image/jpeg", "image/gif", "image/webp"];

    /// <summary>
    /// Both sizes are 10 MiB, 10,485,760 bytes.
    /// </summary>
    public const long MaxEmailBytes = 10 * 1048576L;
    public const long MaxFileBytes = 10L * 1048576;
    public const int NameMax = 200;
    public const int SubjectMax = 300;
    public const int BodyMax = 20_000;
    /// Words shown in notices are short; long paragraphs go in the message itself.
    public const int BroadcastTitleMax = 200;
    public const int BroadcastBodyMax = 4000;
    /// The same message going twice to one address gives the same key.
    public static string CopyKey(string address, string subject, string body)
        => address.Trim().ToLowerInvariant() + "\x01" + subject + "\x01" + body;

    /// Whether a reply is someone asking for the messages to stop. Narrow on purpose: texting STOP
    /// silences the sender, so this matches the words providers agree mean it and nothing else.
    public static bool IsStop(string reply)
    {
        // Case, surrounding space and trailing full stops or exclamation marks are ignored, so
        // "stop!" matches; a null reply matches nothing.
        var r = reply?.Trim().TrimEnd('.', '!').ToUpperInvariant();
        return r is "STOP" or "STOP ALL" or "UNSUBSCRIBE" or "END" or "QUIT" or "CANCEL";
    }

    /// <summary>
    /// Padded to at least four digits: 7 gives "LT-0007", while 12345 gives "LT-12345" with nothing
    /// cut off.
    /// </summary>
    public static string SendReference(int id) => "LT-" + id.ToString("0000", CultureInfo.InvariantCulture);
    /// <summary>
    /// Broadcasts pad to three digits: 7 gives "BC-007".
    /// </summary>
    public static string BroadcastReference(int id) => "BC-" + id.ToString("000", CultureInfo.InvariantCulture);

    /// <summary>
    /// Only the "#rrggbb" form passes, in either case of letter; "#abc" and names such as "red" do
    /// not.
    /// </summary>
    public static bool IsHexColour(string? value)
        => value is { Length: 7 } v && v[0] == '#' && v[1..].All(Uri.IsHexDigit);

    /// What a notice is doing on a given day. Withdrawn wins over the dates.
    public static BroadcastState StateOf(DateTime from, DateTime until, bool withdrawn, DateTime today)
        => withdrawn ? BroadcastState.Withdrawn
         : today.Date < from.Date ? BroadcastState.Upcoming
         : today.Date > until.Date ? BroadcastState.Ended
         : BroadcastState.Showing;

    /// The people who can still see a notice — which is what decides whether ending it early makes
    /// sense and whether its confirmation numbers are "of how many".
    public static bool StillShows(BroadcastState state, bool confirmRead, bool confirmed)
        => state == BroadcastState.Showing && !(confirmRead && confirmed);

    // ---- booking a time with staff -----------------------------------------
    public static readonly TimeSpan SoonestBooking = TimeSpan.FromMinutes(5);
    /// <summary>
    /// Bookings may be made from five minutes ahead up to sixty days ahead.
    /// </summary>
    public static readonly TimeSpan LatestBooking = TimeSpan.FromDays(60);
}
