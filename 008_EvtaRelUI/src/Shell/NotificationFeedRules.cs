using Raldalio.Application.DTOs.Notifications;
using Raldalio.Core.Mail;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Shell;

/// <summary>
/// The rules of the bell's feed. They decide what the banner shows, how a
/// message thread collapses into one row, how old a row reads and where a
/// stored route leads. They are pure and stand alone, so they can be tested
/// apart from the drawn bell.
/// </summary>
public static class NotificationFeedRules
{
    /// <summary>
    /// How many message rows the pc window shows.
    /// </summary>
    public const int MessageRowsShown = 4;

    /// <summary>
    /// The seat-cover opener's path. A route that still carries it is sent
    /// to the appointments page.
    /// </summary>
    private const string SeatPath = "/appointments/cover/seat";

    /// <summary>
    /// Whether the threads should be asked again because of this reading:
    /// both readings are known and they differ.
    /// </summary>
    public static bool ReadsAgainForThreads(int? before, int? now)
        => before.HasValue && now.HasValue && before != now;

    /// <summary>
    /// The newest unread item past the floor that is not a message, or
    /// <c>null</c> when there is none.
    /// </summary>
    public static NotificationFeedItemDto? BannerItem(IEnumerable<NotificationFeedItemDto> items, long floor)
        => items.Where(i => !i.IsRead && i.Id > floor && !IsMessage(i))
            .OrderByDescending(i => i.CreatedAt).ThenByDescending(i => i.Id)
            .FirstOrDefault();

    /// <summary>
    /// How many unread items past the floor that are not messages come on
    /// top of the one the banner shows.
    /// </summary>
    public static int BannerMore(IEnumerable<NotificationFeedItemDto> items, long floor)
        => Math.Max(0, items.Count(i => !i.IsRead && i.Id > floor && !IsMessage(i)) - 1);

    /// <summary>
    /// Whether the item is an internal mail message.
    /// </summary>
    public static bool IsMessage(NotificationFeedItemDto item)
        => item.Kind == "mailMessage";

    /// <summary>
    /// What a message row collapses by. It uses the thread when the route
    /// names one. A message with no thread is a group of its own, keyed by
    /// its id under a prefix that can never spell a thread.
    /// </summary>
    public static string MessageThread(NotificationFeedItemDto item)
        => MailRules.ThreadOfRoute(item.Route) is { } id
            ? "thread:" + id.ToString(System.Globalization.CultureInfo.InvariantCulture)
            : "notification:" + item.Id.ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// The unread message rows past the floor, one per thread (its newest
    /// message), newest first.
    /// </summary>
    public static IReadOnlyList<NotificationFeedItemDto> MessageRows(IEnumerable<NotificationFeedItemDto> items, long floor)
        => items
            .Where(i => IsMessage(i) && !i.IsRead && i.Id > floor)
            .GroupBy(MessageThread)
            .Select(thread => thread.OrderByDescending(i => i.CreatedAt).ThenByDescending(i => i.Id).First())
            .OrderByDescending(i => i.CreatedAt).ThenByDescending(i => i.Id)
            .ToList();

    /// <summary>
    /// The items newest first, split into "Today" and "Earlier" by the New
    /// Zealand day. A heading with no items is left out.
    /// </summary>
    public static IReadOnlyList<(string Heading, IReadOnlyList<NotificationFeedItemDto> Items)> Groups(IEnumerable<NotificationFeedItemDto> items, DateTime nowUtc)
    {
        // Today is taken as the New Zealand calendar date of now, so an item written late in the
        // evening in UTC can still count as today locally.
        var today = NzClock.FromUtc(nowUtc).Date;
        // Sorting once here keeps both groups newest first, because the filters below keep that
        // order; ties on time fall back to the higher id.
        var newest = items.OrderByDescending(i => i.CreatedAt).ThenByDescending(i => i.Id).ToList();
        var result = new List<(string Heading, IReadOnlyList<NotificationFeedItemDto> Items)>();
        // Each item lands in exactly one group, since the two filters are exact opposites on the
        // same date.
        var recent = newest.Where(i => NzClock.FromUtc(i.CreatedAt).Date == today).ToList();
        var older = newest.Where(i => NzClock.FromUtc(i.CreatedAt).Date != today).ToList();
        // An empty heading is left out, so an empty feed gives an empty list, not two bare
        // headings.
        if (recent.Count > 0) result.Add(("Today", recent));
        if (older.Count > 0) result.Add(("Earlier", older));
        return result;
    }

    /// <summary>How long ago, for a row: "Just now", "5 minutes ago",
    /// "Yesterday" and so on.</summary>
    public static string When(DateTime createdUtc, DateTime nowUtc)
    {
        // A creation time later than now gives a negative age, which reads "Just now".
        var age = nowUtc - createdUtc;
        if (age < TimeSpan.FromMinutes(1)) return "Just now";
        // Minutes are truncated, so an age of 59 minutes 50 seconds reads "59 minutes ago".
        if (age < TimeSpan.FromHours(1)) return Ago((int)age.TotalMinutes, "minute");
        // Past the first hour, days count New Zealand calendar dates, not 24-hour spans: an item
        // from 23:30 read at 00:30 the next day is "Yesterday" though only an hour old.
        var days = (NzClock.FromUtc(nowUtc).Date - NzClock.FromUtc(createdUtc).Date).Days;
        // Day 0 reads in whole hours, so an age of 3 h 40 min reads "3 hours ago".
        return days == 0 ? Ago((int)age.TotalHours, "hour") : days == 1 ? "Yesterday" : Ago(days, "day");
    }

    /// <summary>
    /// Only exactly 1 takes the singular, so 0 reads "0 days ago".
    /// </summary>
    private static string Ago(int n, string unit)
        => n == 1 ? "1 " + unit + " ago" : $"{n} {unit}s ago";

    /// <summary>Which icon a notification of this kind wears.</summary>
    public static string Icon(string kind) => kind switch
    {
        "staffAdded" => "users",
        "formFiled" => "form",
        "birthday" => "cake",
        "detailsChanged" => "pencil",
        "serviceChanged" => "layers",
        "exitCompleted" => "out",
        "planSentToNasc" => "send",
        "journalStraightOn" => "pencil",
        "formDecided" => "form",
        "coverAsked" => "seat",
        "coverOffered" => "seat",
        "coverDecided" => "seat",
        "shiftChanged" => "calendar",
        "earlyFinish" => "out",
        "missedCheckIn" => "calendar",
        "cannotCome" => "calendar",
        "runningLate" => "clock",
        "visitorArrived" => "users",
        "visitorStillIn" => "users",
        "pharmacyRequest" => "store",
        "medicineNotGiven" => "health",
        "mailMessage" => "mail",
        "appointmentChanged" => "calendar",
        "claimReviewed" => "receipt",
        "planChanged" => "outline",
        "feedbackAnswered" => "feedback",
        // A kind this build does not know wears the bell.
        _ => "bell"
    };

    /// <summary>
    /// Where a row goes on the pc. The feedback settings route opens the
    /// settings page on its feedback tab. A seat-cover route opens the
    /// appointments page on its cover key. Any other route stays as it is.
    /// </summary>
    public static string PcRoute(string route)
    {
        // The rest after the prefix must be empty or a single slash, so "/settings/feedbackx" or a
        // deeper path falls through unchanged.
        if (route.StartsWith("/settings/feedback", StringComparison.OrdinalIgnoreCase)
            && route["/settings/feedback".Length..] is "" or "/")
        {
            return "/settings?tab=feedback";
        }
        // The prefix test ignores case, but the slice below relies on the prefix having the same
        // length as SeatPath.
        if (!route.StartsWith(SeatPath, StringComparison.OrdinalIgnoreCase))
            return route;

        // The key is matched as a whole query parameter, not as a suffix. Its
        // value is decoded because routes ship percent-escaped.
        var query = route[SeatPath.Length..];
        // Text after the path that is not a query, as in "/appointments/cover/seatx", leaves the
        // route untouched.
        if (query.Length > 0 && query[0] != '?')
            return route;
        // The first "key=" parameter wins, and "+" is read as a space before percent-decoding; for
        // example "key=a%2Bb+c" gives "a+b c".
        var key = query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)
            .Where(p => p.StartsWith("key=", StringComparison.Ordinal))
            .Select(p => Uri.UnescapeDataString(p["key=".Length..].Replace('+', ' ')))
            .FirstOrDefault();
        // A missing or empty key still opens the appointments page. A found key is escaped again,
        // so "a+b c" becomes "cover=a%2Bb%20c".
        return string.IsNullOrEmpty(key) ? "/appointments" : "/appointments?cover=" + Uri.EscapeDataString(key);
    }

    /// <summary>What the note about notifications that are not shown says.</summary>
    public static string DroppedLine(int dropped)
        => dropped == 1
            ? "1 notification is not shown. It points at a record you no longer have access to."
            : $"{dropped} notifications are not shown. They point at records you no longer have access to.";
}
