using System.Globalization;

namespace Raldalio.Core.Funding;

/// <summary>
/// The checks that run over the whole feed before the list is drawn.
///
/// <para>Every one is a way of <em>spotting</em> something that smells wrong — nothing here stops a
/// claim, and an invoice that is fine stays fine. These are settled from fields that are actually on
/// each claim.</para>
/// </summary>
public static class QueueCheckRules
{
    /// <summary>After this long a claim is reported as late — read on its <i>service period end</i>, not its start.</summary>
    public const int StaleDays = 30;

    /// <summary>How far back a paid claim counts when looking for duplicates.</summary>
    public const int PaidLookbackDays = 28;

    /// <summary>An invoice above this amount is flagged.</summary>
    public const decimal LargeAmount = 5000m;

    public const string DuplicateCheck    = "Same person paid, period and amount";
    public const string OverlapCheck      = "Period overlaps another claim";
    public const string SameAmountCheck   = "Same person paid and amount on another client";
    public const string NotLinkedCheck    = "Check this client has this contractor";
    public const string LargeAmountCheck  = "Amount over $5,000";
    public const string FortnightCheck    = "Over the fortnight's amount";
    public const string StaleCheck        = "Older than 30 days";
    public const string NothingAttachedCheck = "Nothing attached";

    /// <summary>The order checks are shown in, most significant first.</summary>
    public static readonly IReadOnlyList<string> LeadOrder =
        [DuplicateCheck, OverlapCheck, SameAmountCheck, NotLinkedCheck, LargeAmountCheck, FortnightCheck, StaleCheck, NothingAttachedCheck];

    private static readonly CultureInfo Nz = NzCulture.Nz;

    /// <summary>What the check means, for tooltips and the UI. Null for a check this system doesn't know.</summary>
    public static string? Means(string what) => what switch
    {
        DuplicateCheck       => $"Another claim, waiting or paid in the last {PaidLookbackDays} days, pays the same person for the same dates and the same amount. It may be a double payment.",
        OverlapCheck         => $"The same person is claiming for the same client and purpose over some of the same days, on another claim waiting or paid in the last {PaidLookbackDays} days. The same days may be paid twice.",
        SameAmountCheck      => "The same person is claiming exactly the same amount for a different client. Make sure each claim is on the right client.",
        NotLinkedCheck       => "The person being paid has no payment information record for this client, so nothing on file says they are the right one to pay.",
        LargeAmountCheck     => "The invoice is for more than $5,000. Read it against what the service authorisation allows before it is paid.",
        FortnightCheck       => "All of the client's claims for one pay period add up to more than their funding allows for a fortnight.",
        StaleCheck           => $"The service period ended more than {StaleDays} days ago, so the claim came in late. Make sure it has not been paid already.",
        NothingAttachedCheck => "No invoice or receipt is attached, and the declaration says a copy of every invoice is uploaded.",
        _ => null,
    };

    /// <summary>Checks that are to <em>know</em> rather than to act on.</summary>
    public static bool RecordOnly(QueueCheck check) => check.What is NothingAttachedCheck or FortnightCheck;

    /// <summary>
    /// The queue's own picture of what is wrong with each compared claim, checked against the other
    /// compared claims and the recently paid ones.
    /// </summary>
    public static Dictionary<int, List<QueueCheck>> Run(IReadOnlyList<QueueCheckSubject> all, DateTime today,
        IReadOnlyList<QueueCheckSubject>? paid = null)
    {
        // Only claims marked Compared are checked or compared against; the rest of the feed is
        // ignored entirely and never gets an entry in the result.
        var pool = all.Where(s => s.Compared).ToList();

        // Paid claims count too, except those already in the pool, so none is compared twice.
        var archive = (paid ?? []).Where(p => pool.All(x => x.ClaimId != p.ClaimId)).ToList();

        var result = new Dictionary<int, List<QueueCheck>>();

        foreach (var subject in pool)
        {
            // What is checked against is the other feed claims plus everything recently paid.
            var others = pool.Where(x => x.ClaimId != subject.ClaimId).ToList();
            // Duplicate and overlap checks look at the paid archive too, but the same-amount check
            // below uses only the other feed claims, so a paid claim never raises it.
            var matched = others.Concat(archive).ToList();

            var checks = new List<QueueCheck>();

            if (subject.Invoiced > LargeAmount)
                checks.Add(new(LargeAmountCheck, $"{Money(subject.Invoiced)} invoiced. Read the invoice against what the service authorisation allows before it is paid."));

            if (!subject.HasDocument)
                checks.Add(new(NothingAttachedCheck, "No invoice or receipt is on this claim, and the declaration says a copy of every invoice is uploaded."));

            // Periods are compared by date only, so claims whose times of day differ still match.
            // Amounts must be exactly equal as decimals.
            var duplicates = matched.Where(x => x.PayeeKey == subject.PayeeKey && x.Start.Date == subject.Start.Date
                                             && x.End.Date == subject.End.Date && x.Invoiced == subject.Invoiced).ToList();
            if (duplicates.Count > 0)
                checks.Add(new(DuplicateCheck, $"Paid to the same person, for the same service period and the same amount as {Names(duplicates)}."));

            // A claim already counted as a duplicate is left out here, so one matching claim
            // raises the duplicate check or the overlap check, never both.
            var overlapsWith = matched.Where(x => x.PayeeKey == subject.PayeeKey && x.ClientId == subject.ClientId
                                               && x.Purpose == subject.Purpose && Overlaps(x, subject) && !duplicates.Contains(x)).ToList();
            if (overlapsWith.Count > 0)
                checks.Add(new(OverlapCheck, $"{subject.PayeeName} is also claiming for {subject.ClientName} over days this claim covers ({Period(subject)}): {Names(overlapsWith, true)}."));

            // Claims already counted as duplicates are left out here as well. A same-period,
            // same-amount match on another client is therefore reported only as a duplicate.
            var sameAmount = others.Where(x => x.PayeeKey == subject.PayeeKey && x.Invoiced == subject.Invoiced
                                            && x.ClientId != subject.ClientId && !duplicates.Contains(x)).ToList();
            if (sameAmount.Count > 0)
                checks.Add(new(SameAmountCheck, $"Dates aside, {subject.PayeeName} is claiming the same amount for {Names(sameAmount)}."));

            // Strictly more than StaleDays: a period that ended exactly 30 days ago is not late,
            // but one that ended 31 days ago is. A period ending after today gives a negative
            // count and is never late.
            if ((today.Date - subject.End.Date).Days > StaleDays)
                checks.Add(new(StaleCheck, $"The service period ended {subject.End.ToString("d MMM yy", Nz)}, {(today.Date - subject.End.Date).Days} days ago."));

            if (!subject.Linked)
                checks.Add(new(NotLinkedCheck, $"{subject.PayeeName} holds no payment information record for {subject.ClientName}, so nothing says they are the right one to pay for this claim."));

            var fortnight = subject.Fortnight;
            // Only a fortnight result that is present and marked over raises the check; a null
            // fortnight raises nothing.
            if (fortnight is { IsOver: true })
                checks.Add(new(FortnightCheck, fortnight.Why));

            // Claims with no checks get no entry, so callers must treat a missing key as "nothing
            // wrong".
            if (checks.Count > 0)
                result[subject.ClaimId] = InLeadOrder(checks);
        }

        return result;
    }

    /// <summary>Most significant first, by <see cref="LeadOrder"/>.</summary>
    public static List<QueueCheck> InLeadOrder(IEnumerable<QueueCheck> checks) =>
        checks.OrderBy(c =>
        {
            // A check name that is not in LeadOrder sorts last. OrderBy keeps equal keys in their
            // original order.
            var order = LeadOrder.ToList().IndexOf(c.What);
            return order < 0 ? int.MaxValue : order;
        }).ToList();

    /// <summary>
    /// The one line to show for a claim — its weightiest check and how many it has — or
    /// null if there is nothing. Checks that are for <see cref="RecordOnly">knowing, not acting</see>
    /// are left out.
    /// </summary>
    public static string? Line(IReadOnlyList<QueueCheck> checks)
    {
        // Record-only checks are dropped before counting, so a claim whose only checks are
        // record-only shows no line at all.
        var lead = InLeadOrder(checks.Where(c => !RecordOnly(c))).ToList();
        return lead.Count == 0 ? null : $"{lead.Count} {(lead.Count == 1 ? "check" : "checks")} · {lead[0].What}";
    }

    /// <summary>
    /// Every check on a row, in the same most-significant-first order, one per line. Same
    /// suppression of record-only checks as <see cref="Line"/>. Null when there is nothing.
    /// </summary>
    public static string? LineTitle(IReadOnlyList<QueueCheck> checks)
    {
        var lead = InLeadOrder(checks.Where(c => !RecordOnly(c))).ToList();
        return lead.Count == 0 ? null : string.Join("\n", lead.Select(c => c.What));
    }

    /// <summary>
    /// The checks on a draft claim as it stands — same order as the list — for the confirmation step.
    ///
    /// <para>The draft takes the place of the waiting claim with the same id, so the two are never
    /// compared against each other.</para>
    /// </summary>
    public static List<QueueCheck> ForDraft(QueueCheckSubject draft, IReadOnlyList<QueueCheckSubject> waiting,
        IReadOnlyList<QueueCheckSubject> paid, DateTime today) =>
        Run([draft, ..waiting.Where(w => w.ClaimId != draft.ClaimId)], today, paid).GetValueOrDefault(draft.ClaimId) ?? [];

    /// <summary>
    /// Whether two service periods meet — sharing a day counts, either way round.
    /// </summary>
    private static bool Overlaps(QueueCheckSubject a, QueueCheckSubject b) =>
        a.Start.Date <= b.End.Date && b.Start.Date <= a.End.Date;

    /// <summary>
    /// A single-day period shows one date with its year. A longer period shows the year only on its
    /// end date, for example "3 Mar – 16 Mar 25".
    /// </summary>
    private static string Period(QueueCheckSubject x) => x.Start.Date == x.End.Date
        ? x.Start.ToString("d MMM yy", Nz)
        : $"{x.Start.ToString("d MMM", Nz)} – {x.End.ToString("d MMM yy", Nz)}";

    /// <summary>
    /// A match with a paid date is marked "(paid …)". Every other match is marked "(waiting)".
    /// </summary>
    private static string Names(IEnumerable<QueueCheckSubject> matches, bool withPeriod = false) => string.Join(", ",
        matches.Select(x => $"{x.Reference} · {x.ClientName} · {Money(x.Invoiced)}" + (withPeriod ? " · " + Period(x) : string.Empty) + (x.PaidOn is { } paidOn ? $" (paid {paidOn.ToString("d MMM", Nz)})" : " (waiting)")));

    /// <summary>
    /// Formatted with two decimals and NZ group separators, so 5250 gives "$5,250.00".
    /// </summary>
    internal static string Money(decimal value) => "$" + value.ToString("N2", Nz);
}
