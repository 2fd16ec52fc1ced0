namespace Raldalio.Core.Funding;

using System.Globalization;
using Raldalio.Core.Enums;

/// <summary>
/// What collecting the claims does, one run per mode: support claims, admin fees and setup fees.
/// </summary>
public static class GenerationRules
{
    /// <summary>
    /// What is said before committing a run.
    /// </summary>
    public const string CommitGate = "This cannot be undone. A mistake is corrected with a credit.";

    public const string RateProvenance = "Worked out on the rates on each client's own funding record as they are now."
        + " Rates are not dated yet, so a rate changed later cannot be told apart from the one used here.";

    public const string NoProviderPayee = "No payment arrangement with the provider";

    /// <summary>
    /// AdministrationSkip treats this reason as ordinary, so on its own it does not make a skip.
    /// </summary>
    public const string AdminUnderMinimum = "Under $1.00 — carried into the next draw";

    /// <summary>
    /// AdministrationReason gives this wording in place of the missing-percentage reason when the
    /// authorisation is superseded; it is ordinary, so it raises no skip either.
    /// </summary>
    public const string AdminBeforePercentage = "An earlier service authorisation predates the administration percentage";

    public const string MarkedAsClaimedReason = "Marked as already claimed";

    /// <summary>
    /// The floor on why a support line is marked as already claimed.
    /// </summary>
    public const int MarkNoteMinimum = 12;

    /// <summary>
    /// Dates and amounts in the sentences below are written in this culture, so a total reads as,
    /// for example, 1,234.50.
    /// </summary>
    private static readonly CultureInfo Culture = NzCulture.Nz;

    /// <summary>
    /// Monday on or before the date. The week runs Monday to Sunday.
    /// </summary>
    public static DateTime MondayOf(DateTime date)
    {
        // DayOfWeek puts Sunday at 0, so adding 6 and taking mod 7 gives Monday 0 up to Sunday 6;
        // a Sunday steps back six days to its own week's Monday.
        var sinceMonday = ((int)date.Date.DayOfWeek + 6) % 7;
        return date.Date.AddDays(-sinceMonday);
    }

    /// <summary>The last Sunday before the week containing today — the estimate's ceiling.</summary>
    public static DateTime LastSunday(DateTime today) => MondayOf(today).AddDays(-1);

    /// <summary>
    /// The nearest Monday: a Sunday goes forward to the Monday after, Tuesday to Saturday go back
    /// to the Monday before.
    /// </summary>
    public static DateTime AlignToClosestMonday(DateTime date)
    {
        // Sunday gives −1, Monday 0 and Saturday 5, so the −3 test below never holds and a Sunday
        // goes back six days rather than forward one.
        var day = (int)date.DayOfWeek - 1;
        if (day < -3)
        {
            return date.Date.AddDays(7 - Math.Abs(day));
        }
        // Friday (4) and Saturday (5) go back four and five days, to that week's Monday rather
        // than the next one.
        if (day > 3)
        {
            return date.Date.AddDays(-Math.Abs(day));
        }
        // Monday to Thursday go back by 0 to 3 days; a Thursday lands three days earlier.
        return date.Date.AddDays(-day);
    }

    /// <summary>The Sunday on or before today — where an administration period ends.</summary>
    public static DateTime AdministrationCeiling(DateTime today) =>
        today.Date.AddDays(-(int)today.Date.DayOfWeek);

    /// <summary>
    /// An administration period ends with the document, or with a pending exit that falls before it.
    /// </summary>
    public static DateTime AdministrationEnd(DateTime documentEnd, DateTime? pendingExitEnd) =>
        pendingExitEnd is { } exit && exit.Date < documentEnd.Date ? exit.Date : documentEnd;

    /// <summary>
    /// One administration period: from the watermark aligned to its closest Monday to the end of
    /// last week.
    /// </summary>
    public static GenerationPeriod Administration(DateTime watermark, DateTime today) =>
        new(AlignToClosestMonday(watermark), AdministrationCeiling(today),
            "From the last admin fee on each service authorisation to the end of last week");

    /// <summary>
    /// The end of last week. Everything between that and today has not happened yet, so claiming it
    /// would be claiming support with no shifts behind it.
    /// </summary>
    public static DateTime SupportCutoff(DateTime today) => MondayOf(today);

    /// <summary>
    /// The support run's window: the earliest unclaimed shift up to the latest one claimed.
    /// </summary>
    public static GenerationPeriod SupportPeriod(DateTime earliest, DateTime latest) =>
        new(earliest.Date, latest.Date, "Every locked shift not yet claimed, up to the end of last week");

    /// <summary>A setup fee has no period: it is dated today and covers nothing.</summary>
    public static GenerationPeriod SetupFee(DateTime today) => new(today.Date, today.Date, "Dated today. A setup fee has no period.");

    /// <summary>
    /// Where the next run of this kind begins — the day after this one ended.
    /// </summary>
    public static DateTime NextWatermark(GenerationPeriod period) => period.End.Date.AddDays(1);

    /// <summary>
    /// Only a setup fee has no period; every other kind, including any added later, has one.
    /// </summary>
    public static bool HasPeriod(GenerationKind kind) => kind != GenerationKind.SetupFee;

    public static string Label(GenerationKind kind) => kind switch
    {
        GenerationKind.AdminFee => "Admin fee",
        GenerationKind.SetupFee => "Setup fees",
        _ => "Support claims",
    };

    public static string ReadyNoun(GenerationKind kind) => kind switch
    {
        GenerationKind.AdminFee => "service authorisations",
        GenerationKind.SetupFee => "service authorisations with no setup fee",
        _ => "service lines with shifts to claim",
    };
    /// <summary>
    /// The total and the date are left null here, so the sentence gives no amount and uses the
    /// wording without a date.
    /// </summary>
    public static string CommitLine(GenerationKind kind, int claims) => ConfirmLine(kind, claims, null, null, 0, 0, []);

    /// <summary>
    /// What committing will do, in a sentence: the button beside the estimate, and the statement
    /// that opens when the button is pressed.
    /// </summary>
    /// <param name="kind">Which mode ran.</param>
    /// <param name="claims">How many claim lines the run would create.</param>
    /// <param name="total">What those claims are worth together, or null when the estimate has not loaded yet.</param>
    /// <param name="takenUpTo">How far the administration was taken.</param>
    /// <param name="markedRows">Support lines marked as already claimed.</param>
    /// <param name="markedAppointments">Shifts on those lines.</param>
    /// <param name="overClients">Clients who go over the service authorisation.</param>
    /// <param name="noFeeDue">Setup fees marked as not due.</param>
    /// <param name="leftOut">Setup fees left out of this run.</param>
    public static string ConfirmLine(GenerationKind kind, int claims, decimal? total, DateTime? takenUpTo, int markedRows, int markedAppointments, IReadOnlyList<string> overClients, int noFeeDue = 0, int leftOut = 0)
    {
        // Any kind other than admin fee or setup fee gets the support wording.
        var how = kind switch
        {
            GenerationKind.AdminFee => takenUpTo is { } until
                ? $"Each service authorisation's admin fee is marked as taken up to {until.ToString("d MMM yy", Culture)}, so the same weeks are not claimed twice."
                : "Each service authorisation's admin fee is marked as taken, so the same weeks are not claimed twice.",
            GenerationKind.SetupFee =>
                "Each service authorisation is marked as having its setup fee, so it cannot be claimed twice.",
            _ =>
                "Their shifts are marked as claimed, so the next run does not pick them up again.",
        };
        var count = Claims(claims);
        // When the total is null the amount is left out entirely, so an estimate that has not
        // loaded never shows as $0.00.
        var line = $"This creates {count}{(total is { } worth ? $" for ${worth.ToString("N2", Culture)}" : string.Empty)}, marked as paid."
            + $" They come off each client's funding and have no GST. They do not go to the queue and no money leaves the bank. {how}";

        // Clauses are added only for counts above zero; the singular and plural wording follows
        // each count on its own.
        if (markedRows > 0)
        {
            line += $" {Claims(markedRows)} {(markedRows == 1 ? "is" : "are")} marked as already claimed:"
                + $" {(markedRows == 1 ? "its" : "their")} {markedAppointments} shift{(markedAppointments == 1 ? " is" : "s are")}"
                + " marked as claimed too, and nothing more is claimed for them.";
        }
        if (overClients.Count > 0)
        {
            // For example two clients read as "Ann, Bo go over the service authorisation.".
            line += $" {string.Join(", ", overClients)} {(overClients.Count == 1 ? "goes" : "go")}"
                + " over the service authorisation.";
        }
        if (noFeeDue > 0)
        {
            line += noFeeDue == 1
                ? " 1 setup fee is marked as not due on its funding record, so no later run charges it."
                : $" {noFeeDue} setup fees are marked as not due on their funding records, so no later run charges them.";
        }
        if (leftOut > 0)
        {
            line += leftOut == 1
                ? " 1 setup fee is left out of this run. The next run offers it again."
                : $" {leftOut} setup fees are left out of this run. The next run offers them again.";
        }
        return line;
    }

    /// <summary>What to say when the claims went through and the mark did not complete.</summary>
    public static string PartialFailureLine(GenerationKind kind, int claims) => kind switch
    {
        GenerationKind.AdminFee => "The claims were created, but the admin fee was not marked as taken. Do not run this again.",
        GenerationKind.SetupFee => "The claims were created, but the service authorisations were not marked as having their setup fee. Do not run this again.",
        _ => "The claims were created, but their shifts were not marked as claimed. Do not run this again.",
    };

    /// <summary>
    /// A missing administration percentage on a superseded service authorisation reads as
    /// <see cref="AdminBeforePercentage"/>. Anything else is what it was.
    /// </summary>
    public static string? AdministrationReason(string? skip, bool superseded) =>
        superseded && skip == "Missing administration percentage on their funding"
            ? AdminBeforePercentage
            : skip;

    /// <summary>
    /// One reason for the run when the service authorisations give several: none when every
    /// reason is an ordinary one, otherwise the first found in priority order, or else the first given.
    /// </summary>
    public static (string Skipped, string Why)? AdministrationSkip(IReadOnlyList<(string Reason, string At)> reasons)
    {
        // No reasons and only ordinary reasons both give null, which means nothing is shown as
        // skipped.
        if (reasons.Count == 0)
        {
            return null;
        }
        if (reasons.All(r => Ordinary.Contains(r.Reason)))
        {
            return null;
        }
        // Priority is searched first and reasons only second, so a higher priority reason wins
        // even when it comes later in the list.
        foreach (var winning in Priority)
        {
            var hit = reasons.FirstOrDefault(r => r.Reason == winning);
            // FirstOrDefault gives a default tuple with a null Reason when nothing matches.
            if (hit.Reason is not null)
            {
                return hit;
            }
        }
        // A reason that is neither ordinary nor in Priority is reported only when no listed reason
        // is present.
        return reasons[0];
    }

    // The reasons that may mean nothing has gone wrong.
    private static readonly string[] Ordinary =
    [
        "All available administration has already been claimed",
        "The service authorisation has not started yet",
        AdminUnderMinimum,
        AdminBeforePercentage,
    ];

    // Most alarming first.
    private static readonly string[] Priority =
    [
        "The service authorisation has no annual allocation",
        "Missing administration percentage on their funding",
        "No unclaimed weeks — the last draw reached the end of the period",
        "The service authorisation has not started yet",
        "The draw came to nothing for this period",
        "All available administration has already been claimed",
    ];

    /// <summary>
    /// The number a run is known by, from the minute it was committed.
    /// </summary>
    public static string Reference(DateTime committedAt) =>
        "GEN-" + committedAt.ToString("yyyyMMdd-HHmm", CultureInfo.InvariantCulture);

    /// <summary>
    /// N0 puts in group separators, so 1234 reads as "1,234 claims".
    /// </summary>
    private static string Claims(int n) => n == 1 ? "1 claim" : $"{n:N0} claims";
}
