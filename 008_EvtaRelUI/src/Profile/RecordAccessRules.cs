using Raldalio.Application.DTOs.Property;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Core;
using Raldalio.Core.Entities.Tenant.Authorization;
using Raldalio.Core.Property;

namespace EvtaRel.UI.Profile;

/// <summary>One person's property card: the things they hold, their open
/// bookings, and the leaving warning when they are leaving.</summary>
public sealed record PropertyCardModel(
    IReadOnlyList<PropertyCardRow> Rows,
    IReadOnlyList<PropertyCardBooking> Bookings,
    string? LeavingLine,
    bool CanIssue,
    bool CanReturnAll,
    bool ShowHistory)
{
    /// <summary>
    /// Empty means no rows held; open bookings do not count.
    /// </summary>
    public bool IsEmpty => Rows.Count == 0;

    /// <summary>The server's card, made display-ready: dates through the
    /// shared rules, the leaving line once, "Due back" on every row of a
    /// person who is leaving, and nothing at all for a viewer who may not
    /// see it.</summary>
    public static PropertyCardModel? Build(
        Raldalio.Application.DTOs.Property.PropertyPersonCardDto? card,
        string firstName, DateTime today)
    {
        // A null or invisible card yields no model at all, so the view draws nothing rather than
        // an empty card.
        if (card is null || !card.Visible) return null;
        // Nobody may change their own card, even with the change right, so issue, return and row
        // actions all hang on this.
        var change = card.CanChange && !card.IsOwn;
        var leaving = !string.IsNullOrEmpty(card.Leaving);
        // A blank first name falls back to "This person", so the leaving line always has a
        // subject.
        var who = string.IsNullOrWhiteSpace(firstName) ? "This person" : firstName;
        // "Left…" wording means the person has already gone; any other leaving text is read as
        // still leaving. The comparison ignores case.
        var line = !leaving ? null
            : card.Leaving!.StartsWith("Left", StringComparison.OrdinalIgnoreCase)
                ? $"{who} has left. {card.Leaving}. Everything below is due back."
                : $"{who} is leaving. {card.Leaving}. Everything below is due back.";
        var rows = card.Rows.Select(r =>
        {
            var since = r.Since is { } s ? PropertyRules.Day(s) : null;
            // "since" is lower case after a model and capitalised when it leads, so a row reads
            // "Laptop · since 3 Mar · North" or "Since 3 Mar · North". Blank parts drop out with
            // their separator.
            var meta = string.Join(" · ", new[] { r.Model, since is null ? null : (r.Model?.Length > 0 ? "since " : "Since ") + since, r.Office }
                .Where(x => !string.IsNullOrWhiteSpace(x)));
            // A row's own due text is kept; "Due back" only fills rows that have none while the
            // person is leaving.
            var due = r.Due ?? (leaving ? "Due back" : null);
            // Server tone wins when the server gave a due date, falling back to "warn" if its tone
            // is empty; without a server due date, only a leaving person's rows get "warn".
            var tone = r.Due is null ? (leaving ? "warn" : null) : r.DueTone is { Length: > 0 } t ? t : "warn";
            // Row actions are withheld from a leaving person's card, where everything is due back
            // rather than issued.
            return new PropertyCardRow(r.ItemId, r.Kind, r.Ident, meta, due, tone,
                CanReturn: change && !leaving, CanOpen: !card.IsOwn);
        }).ToList();
        // Only requested or booked bookings still running today or later show, soonest first. Only
        // a requested booking can be acted on, and only when the server allows it.
        var bookings = card.Bookings
            .Where(b => b.State is PropertyBookingState.Requested or PropertyBookingState.Booked && b.End.Date >= today.Date)
            .OrderBy(b => b.Start)
            .Select(b => new PropertyCardBooking(b.Id, b.CarIdent, When(b.Start, b.End, today), b.Purpose,
                b.CanAct && b.State == PropertyBookingState.Requested))
            .ToList();
        // Return-all needs at least one row; history is hidden on one's own card.
        return new PropertyCardModel(rows, bookings, line, change, change && rows.Count > 0, !card.IsOwn);
    }

    /// <summary>A booking's time, worded — "Today, 9:00 to 11:00" — with the
    /// day repeated when the booking runs past one day.</summary>
    public static string When(DateTime start, DateTime end, DateTime today)
    {
        string DayWord(DateTime d) => d.Date == today.Date ? "Today"
            : d.Date == today.Date.AddDays(1) ? "Tomorrow"
            : PropertyRules.DayShort(d);
        // A booking within one day names the day once, "Today, 9:00 to 11:00"; one crossing
        // midnight names both, "Today, 22:00 to Tomorrow, 06:00".
        return start.Date == end.Date
            ? $"{DayWord(start)}, {PropertyRules.Time(start)} to {PropertyRules.Time(end)}"
            : $"{DayWord(start)}, {PropertyRules.Time(start)} to {DayWord(end)}, {PropertyRules.Time(end)}";
    }
}

/// <summary>A reason a person can give to open a record, with the phrase
/// that fits inside the basis sentence ("Open for a phone call from
/// family until …").</summary>
public sealed record AccessReason(string Key, string Label, string Phrase)
{
    /// <summary>
    /// This key marks the one reason whose phrase comes from free text; its own phrase stays empty.
    /// </summary>
    public const string OtherKey = "other";
    public static IReadOnlyList<AccessReason> Defaults { get; } =
    [
        new("family", "Phone call from family", "a phone call from family"),
        new("service", "Service query", "a service query"),
        new("funding", "Funding query", "a funding query"),
        new("incident", "Incident", "an incident"),
        new(OtherKey, "Other", string.Empty),
    ];
    /// <summary>
    /// Other is recognised by key alone, so its label can change without breaking the empty-text
    /// check.
    /// </summary>
    public bool IsOther => Key == OtherKey;
}

/// <summary>How long a pick stays open, from the authorization settings —
/// the one number, so the chip, the saved until and the counter agree.</summary>
public sealed record ReasonWindow(ReasonAccessLength Length, int EndOfDayHour)
{
    /// <summary>
    /// The default keeps access until the end of the day at hour 24, that is midnight.
    /// </summary>
    public static ReasonWindow Default { get; } = new(ReasonAccessLength.UntilEndOfDay, 24);

    /// <summary>From a profile's record access settings, or the default
    /// when the profile has none.</summary>
    public static ReasonWindow From(ProfileRecordAccessDto? access) => access is null
        ? Default
        : new(access.ReasonLength, access.EndOfDayHour);

    /// <summary>
    /// The same call backs the footnote and the saved basis, so the promised time and the stored
    /// one agree.
    /// </summary>
    public DateTime? Until(DateTime now) => AccessRequestRules.ReasonUntil(now, Length, EndOfDayHour);
}

/// <summary>A record opened by reason: who opened it, for what, until when.
/// The same sentence on the profile and in the overlay.</summary>
public sealed record AccessBasis(string Phrase, DateTime? Until);

/// <summary>Opening a record by reason: the banner's lines, the overlay's
/// title and lines, the footnote beside the reasons and a locked page's
/// card line.</summary>
public static class RecordAccessRules
{
    /// <summary>The last part the banner warns in.</summary>
    public static readonly TimeSpan WarnBefore = TimeSpan.FromMinutes(5);

    /// <summary>The banner's single pill wording (static prototype).</summary>
    public const string EndingBadge = "5 minutes left";

    /// <summary>The banner's secondary control when asked to say more.</summary>
    public const string RenewLabel = "Give another reason";

    /// <summary>The banner's secondary control on a page that is locked.</summary>
    public const string OpenLabel = "Open with a reason";

    /// <summary>The banner's lapsed notice continues with this — the static
    /// prototype's "… Your change is kept and saves once you give a reason."</summary>
    public const string LapsedNoticeTail = "Your change is kept and saves once you give a reason.";

    /// <summary>The overlay's Other-row error (static prototype).</summary>
    public const string OtherMissing = "Say what it is for, or pick a reason above.";

    public static RecordAccessState State(bool restricted, AccessBasis? basis, DateTime now)
    {
        // A given basis outranks the restricted flag, so a restricted record opened by reason
        // reports the reason's state, never Restricted.
        if (basis is not null)
        {
            // A basis with no end never counts down or lapses; it stays open until sign-out, as
            // UntilWords words it.
            if (basis.Until is not { } until) return RecordAccessState.Reason;
            // The end instant itself already counts as lapsed, so a reason until 2:30 pm is Lapsed
            // at 2:30 sharp, not only after it.
            if (now >= until) return RecordAccessState.Lapsed;
            // Inside the last WarnBefore (five minutes) the state turns Ending, so a basis until
            // 2:30 pm reads Reason at 2:24 and Ending at 2:26. Exactly five minutes out still
            // counts as Ending, since only a strictly larger gap stays Reason.
            return until - now > WarnBefore ? RecordAccessState.Reason : RecordAccessState.Ending;
        }
        return restricted ? RecordAccessState.Restricted : RecordAccessState.Full;
    }

    /// <summary>
    /// Ending and Lapsed still count as opened by reason, so the banner keeps the reason's sentence
    /// through the countdown and after it ends.
    /// </summary>
    public static bool OpenedByReason(RecordAccessState state) => state is RecordAccessState.Reason
        or RecordAccessState.Ending or RecordAccessState.Lapsed;

    /// <summary>The basis from a chosen reason and its free text — null when
    /// the Other line is empty (the dialog stays open and says which).</summary>
    public static AccessBasis? Give(AccessReason reason, string? otherText, DateTime now, ReasonWindow window)
    {
        var other = (otherText ?? string.Empty).Trim();
        // Other with blank or whitespace-only text gives no basis, and the caller keeps the dialog
        // open.
        if (reason.IsOther && other.Length == 0) return null;
        // Free text is quoted so the sentence reads "Open for “court papers” until …".
        var phrase = reason.IsOther ? $"“{other}”" : reason.Phrase;
        return new AccessBasis(phrase, window.Until(now));
    }

    /// <summary>The clock, lower case, as the interface writes it — "5:00 pm".</summary>
    public static string Time(DateTime at) =>
        at.ToString("h:mm", System.Globalization.CultureInfo.InvariantCulture)
        + (at.Hour >= 12 ? " pm" : " am");

    /// <summary>"you sign out", "midnight", "12:00 am tomorrow", "2:30 pm".</summary>
    public static string UntilWords(DateTime? until, DateTime now)
    {
        if (until is not { } end) return "you sign out";
        // An end at 00:00 on the next day reads as "midnight" rather than "12:00 am tomorrow"; any
        // other end on a later date gets " tomorrow", even when it lies more than one day ahead.
        if (end.TimeOfDay == TimeSpan.Zero && end.Date == now.Date.AddDays(1)) return "midnight";
        if (end.Date > now.Date) return Time(end) + " tomorrow";
        return Time(end);
    }

    /// <summary>The banner's line. Opened says what the reason was and when it
    /// runs out; lapsed says when it ended and that saving asks again.</summary>
    public static string BasisLine(RecordAccessState state, AccessBasis basis, DateTime now) =>
        state == RecordAccessState.Lapsed && basis.Until is { } end
            ? "Your reason ended at " + Time(end) + ". Saving asks for a new one."
            : "Open for " + basis.Phrase + " until " + UntilWords(basis.Until, now);

    /// <summary>One phrase per reason a record can be locked, matching the
    /// static prototype's wording: not in your team, below yours, not below
    /// yours.</summary>
    public static string LockTitle(string personFirst, string? ownPeople = null) => ownPeople switch
    {
        "below" => personFirst + " is not in a team you lead or one below it",
        "rank" => "You do not outrank " + personFirst,
        _ => personFirst + " is not in a team you lead",
    };

    /// <summary>A server-issued access signal's basis, for the banner. An end
    /// before the last possible year is a countdown; the sentence is the one
    /// the reason wrote.</summary>
    public static AccessBasis? FromServer(DateTime? until, string? reason) =>
        until is { } end
            ? new AccessBasis(string.IsNullOrEmpty(reason) ? "the reason you gave" : reason,
                end.Year < DateTime.MaxValue.Year ? end : null)
            : null;

    /// <summary>The locked frame's explanation, naming the supervisor when
    /// there is one.</summary>
    public static string LockSubline(string personFirst, string? supervisorName) =>
        OverlaySubline(personFirst) + (string.IsNullOrEmpty(supervisorName) ? string.Empty
            : " " + supervisorName + " is their supervisor.");

    /// <summary>A tab's accessible name when its page is locked — screen-
    /// reader spans carry it because CSS content generation does not reach
    /// assistive technology.</summary>
    public static string LockLabel(string tabLabel) => tabLabel + ", locked";

    /// <summary>The overlay's title: the question when opening, the save
    /// prompt when saving, and a plain title when the reason is refused.</summary>
    public static string OverlayTitle(ReasonPrompt prompt, string personFirst, bool refused) => refused
        ? "Open " + personFirst + "’s record"
        : prompt == ReasonPrompt.Save
            ? "Give a reason to save"
            : "Why are you opening " + personFirst + "’s record?";

    /// <summary>"Your name and reason go on [name]’s history."</summary>
    public static string OverlaySubline(string personFirst) =>
        "Your name and reason go on " + personFirst + "’s history.";

    /// <summary>The line shown while viewing as someone else: a reason can
    /// only be given as yourself.</summary>
    public static string RefusedLine(string viewingAs) =>
        "You are viewing as " + viewingAs + ". A reason can only be given as yourself.";

    /// <summary>The lapsed overlay's notice: "Your reason ended at 2:40 pm."</summary>
    public static string LapsedNotice(AccessBasis basis) =>
        basis.Until is { } end ? "Your reason ended at " + Time(end) + "." : "Your reason ended.";

    /// <summary>The footnote beside the reasons — empty while nothing is
    /// picked, "Open until 2:30 pm" once one is (read-only either way).</summary>
    public static string Footnote(AccessReason? picked, DateTime now, ReasonWindow window) =>
        picked is null ? string.Empty : "Open until " + UntilWords(window.Until(now), now);

    /// <summary>The overlay's primary button: "Save" when asked to save,
    /// otherwise "Open record".</summary>
    public static string GoLabel(ReasonPrompt prompt) => prompt == ReasonPrompt.Save ? "Save" : "Open record";

    /// <summary>A locked page's card line: region beside the membership word
    /// or "client since".</summary>
    public static string RestrictedMeta(
        string? region, bool hasAddress, DateTime since, bool isClient, string typeBadge) =>
        ProfileFormat.JoinMeta(new string?[]
        {
            hasAddress && region is { Length: > 0 } ? region : null,
            isClient ? "client since " + ProfileFormat.Month(since)
                : typeBadge.ToLowerInvariant() + " since " + ProfileFormat.Month(since),
        });
}

/// <summary>The overlay's own state: which reason is picked and the free
/// text behind Other. Tried is set on a failed attempt so a press on an
/// empty Other line names the problem.</summary>
public sealed class ReasonChoice
{
    /// <summary>
    /// Picked changes only through Pick and Reset, so picking a new reason always clears Tried.
    /// </summary>
    public AccessReason? Picked { get; private set; }
    public string OtherText { get; set; } = string.Empty;
    public bool Tried { get; private set; }

    /// <summary>Other chosen with empty text, after a press — the red line.</summary>
    public bool OtherBad => Picked?.IsOther == true && Tried && OtherText.Trim().Length == 0;

    /// <summary>Choosing a reason clears the failed press.</summary>
    public void Pick(AccessReason reason) { Picked = reason; Tried = false; }

    /// <summary>Each fresh overlay (tab and header open it the same way).</summary>
    public void Reset() { Picked = null; OtherText = string.Empty; Tried = false; }

    /// <summary>The basis to give, new window — or null on an empty Other.</summary>
    public AccessBasis? TryGive(DateTime now, ReasonWindow window)
    {
        // With nothing picked there is no basis and Tried stays unset, so no red line appears.
        if (Picked is not { } picked) return null;
        if (RecordAccessRules.Give(picked, OtherText, now, window) is { } basis) return basis;
        // Only this path sets Tried, so OtherBad shows just after a press on an empty Other.
        Tried = true; // Other chosen, text empty — name the problem.
        return null;
    }
}
