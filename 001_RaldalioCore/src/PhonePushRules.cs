using System.Globalization;

namespace Raldalio.Core;

/// <summary>
/// The short field names and values the app on a person's own phone and the
/// server share, and the one translation of visits and taps both ways.
/// </summary>
public static class PhonePushRules
{
    /// <summary>
    /// What the phone app calls each notification kind it shows.
    /// </summary>
    public const string Notification = "n";

    public const string ToDoList = "i";
    public const string HereForSupervision = "sh";
    public const string Urgent = "ur";
    public const string NewMessage = "nm";
    public const string Broadcast = "b";
    public const string LetGo = "g";
    public const string Standing = "c";

    /// <summary>The visits one sitting holds.</summary>
    public const string Roster = "v";

    /// <summary>
    /// The most visits read or written at once.
    /// </summary>
    public const int MaxVisits = 40;

    /// <summary>A visit's start and end, to the minute.</summary>
    private const string Stamp = "yyyyMMddHHmm";

    /// <summary>
    /// Each visit's tap, written <c>serviceId|digit[;serviceId|digit…]</c>.
    /// </summary>
    public const string TapsKey = "t";

    /// <summary>The phone's own ID.</summary>
    public const string DeviceKey = "d";

    /// <summary>
    /// What a notification is about (<see cref="AboutOf"/>).
    /// </summary>
    public const string AboutKey = "a";

    public const string SittingKey = "s";
    public const string WhatKey = "w";
    public const string RouteKey = "r";
    public const string VisitsKey = "v";

    /// <summary>
    /// Whether a notification kind is pushed to a phone at all: any known
    /// kind but birthdays.
    /// </summary>
    public static bool PushesKind(string kind)
    {
        // Ordinal matching means kind must match NotificationKinds.All exactly, including case.
        return NotificationKinds.All.Contains(kind, StringComparer.Ordinal)
            && kind != "birthday";
    }

    /// <summary>
    /// Reads a taps value - <c>id|digit</c> entries separated by <c>;</c> -
    /// into each visit's tap. A malformed entry, or a digit that is not a
    /// <see cref="VisitTap"/>, yields nothing for it.
    /// </summary>
    private static Dictionary<string, VisitTap> ParseTaps(string? text)
    {
        var taps = new Dictionary<string, VisitTap>(StringComparer.Ordinal);

        if (string.IsNullOrWhiteSpace(text))
        {
            return taps;
        }

        // The limit applies to entries, not to distinct IDs. A repeated ID uses up one of the 40
        // places, and its last valid digit wins.
        foreach (var clause in text.Split(';', StringSplitOptions.RemoveEmptyEntries).Take(MaxVisits))
        {
            var fields = clause.Split('|');

            // This 64-character limit on IDs matches the one in ParseVisits.
            if (fields.Length != 2 || fields[0].Length is > 64 or 0) continue;

            // NumberStyles.None rejects signs and spaces. A value above 255 fails to parse, and a
            // defined byte that is not a member, such as 9, is dropped by IsDefined.
            if (byte.TryParse(fields[1], NumberStyles.None, CultureInfo.InvariantCulture, out var digit)
                && Enum.IsDefined((VisitTap)digit))
            {
                taps[fields[0]] = (VisitTap)digit;
            }
        }

        return taps;
    }

    /// <summary>
    /// Reads a visits value - <c>serviceId|start|end|needsCheckIn|going</c> for
    /// each visit, separated by <c>;</c> - back into the visits, with each
    /// one's tap from <paramref name="taps"/>. A malformed entry or an
    /// over-long service ID yields nothing for that visit, and no more than
    /// <see cref="MaxVisits"/> are read.
    /// </summary>
    public static List<VisitChange> ParseVisits(string? text, string? taps = null)
    {
        var visits = new List<VisitChange>();
        // A blank visits text returns before the taps are parsed, so taps sent without visits are
        // ignored.
        if (string.IsNullOrWhiteSpace(text)) return visits;
        var tappedBy = ParseTaps(taps);

        foreach (var clause in text.Split(';', StringSplitOptions.RemoveEmptyEntries).Take(MaxVisits))
        {
            var fields = clause.Split('|');

            if (fields.Length != 5
                || fields[0].Length is > 64 or 0)
                continue;

            // An empty or malformed time becomes null rather than dropping the visit, which
            // matches FormatVisits writing "" for a missing time.
            var start = Read(fields[1]);
            var end = Read(fields[2]);

            // Going is only trusted with both times.
            var going = fields[4] == "1" && start is not null && end is not null;
            // A visit with no tap entry gets VisitTap.Unknown, the enum's default value.
            var tap = tappedBy.GetValueOrDefault(fields[0]);

            // Only the exact text "1" is read as true, and anything else as false.
            visits.Add(new VisitChange(fields[0], start, end, fields[3] == "1", going, tap));
        }

        return visits;
    }

    private static DateTime? Read(string text)
    {
        // Parsed with DateTimeStyles.None, so the result has Kind Unspecified. Any time zone
        // meaning has to be agreed on outside this format.
        return DateTime.TryParseExact(text, Stamp, CultureInfo.InvariantCulture, DateTimeStyles.None, out var at)
            ? at
            : null;
    }

    /// <summary>
    /// What <see cref="AboutKey"/> says: <see cref="NewMessage"/> when there
    /// is at least one kind and every kind is a mail message, otherwise null.
    /// </summary>
    public static string? AboutOf(IEnumerable<string> kinds)
    {
        var any = false;

        foreach (var kind in kinds)
        {
            // One kind that is not a mail message is enough to return null at once, whatever the
            // other kinds are.
            if (kind != "mailMessage") return null;
            any = true;
        }

        // A push only goes out with something for it to be about.
        return any ? NewMessage : null;
    }

    /// <summary>
    /// A sitting's name on the phone: the tenant's and the account's IDs,
    /// without dashes, joined by a dot.
    /// </summary>
    public static string SittingOf(Guid tenantId, Guid accountId)
    {
        // The N format has no dashes and no dots, so the single dot always separates the two IDs.
        // The result is 32 + 1 + 32 = 65 characters.
        return $"{tenantId:N}.{accountId:N}";
    }

    /// <summary>
    /// Each visit whose tap is known, as <c>serviceId|digit</c>, separated by <c>;</c>.
    /// </summary>
    public static string FormatTaps(IEnumerable<VisitChange> visits)
    {
        // Take runs before Where, so both writers use the same first 40 visits that ParseVisits
        // would read back.
        return string.Join(";", visits
            .Take(MaxVisits)
            .Where(v => v.Tap is not VisitTap.Unknown)
            .Select(v => v.Key + "|" + ((byte)v.Tap).ToString(CultureInfo.InvariantCulture)));
    }

    /// <summary>
    /// Each visit as <c>serviceId|start|end|needsCheckIn|going</c>, separated by <c>;</c>.
    /// </summary>
    public static string FormatVisits(IEnumerable<VisitChange> visits)
    {
        // Keys are not escaped here, so a key containing ';' or '|' would split into the wrong
        // fields when read back.
        return string.Join(";", visits
            .Take(MaxVisits)
            .Select(v => string.Join("|",
                v.Key,
                v.Start?.ToString(Stamp, CultureInfo.InvariantCulture) ?? "",
                v.End?.ToString(Stamp, CultureInfo.InvariantCulture) ?? "",
                v.NeedsCheckIn ? "1" : "0",
                v.Going ? "1" : "0")));
    }

    public sealed record VisitChange(string Key, DateTime? Start, DateTime? End, bool NeedsCheckIn, bool Going, VisitTap Tap = VisitTap.Unknown);

    /// <summary>
    /// A visit's standing answer to its own check-in push - <see cref="VisitChange.Tap"/>.
    /// </summary>
    public enum VisitTap : byte
    {
        /// <summary>The server does not know one way or the other.</summary>
        Unknown,

        /// <summary>
        /// The numeric values 0 to 3 are the digits sent in the taps text, so existing members must
        /// not be reordered.
        /// </summary>
        NotIn,

        In,

        InOutElsewhere,
    }
}
