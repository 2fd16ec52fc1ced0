using Raldalio.Core.Enums;

namespace Raldalio.Core.Services;

/// <summary>What the overlap screen knows about one service document. Dates only, because time of day does not take part in any of this.</summary>
public sealed record OverlapDocument(int Id, DateTime StartDate, DateTime EndDate, bool CreatedInNext, IReadOnlyList<OverlapClaim> Claims)
{
    /// <summary>When the document was entered. Shown on the screen and used to choose between two twins.</summary>
    public DateTime EnteredAt { get; init; }

    /// <summary>What the document is, not how members add up: how many, their length, their total amount.</summary>
    public (float Amount, float Units, float Time, int? Count) Measure { get; init; }
}

/// <summary>
/// ServiceStart holds the date only when built through From.
/// </summary>
public sealed record OverlapClaim(DateTime ServiceStart, ServiceClaimStatus Status)
{
    /// <summary>A claim with no service start yet (0001-01-01) is the date the document starts.</summary>
    public static OverlapClaim From(DateTime claimStartDate, DateTime date, ServiceClaimStatus status) =>
        new(claimStartDate.Year > 1900 ? claimStartDate.Date : date.Date, status);
}

/// <summary>The overlapping part of two documents, the earlier one first.</summary>
public sealed record OverlapPair(int EarlierId, int LaterId, DateTime SharedStart, DateTime SharedEnd, bool CanKeep, DateTime ShortenEnd, DateTime? ClaimInCut)
{
    /// <summary>
    /// Both ends count. 1 March to 3 March is 3 days.
    /// </summary>
    public int Days => (SharedEnd.Date - SharedStart.Date).Days + 1;

    /// <summary>The earlier document's own dates, beside the clipped SharedStart. For display.</summary>
    public DateTime EarlierStart { get; init; }

    /// <summary>
    /// With the same start, shortening the earlier document would leave it no days at all.
    /// </summary>
    public bool SameStart => EarlierStart.Date == SharedStart.Date;

    /// <summary>Shortening is only possible when the two documents do not start on the same day and no claim of the earlier document falls in the part that would be cut off.</summary>
    public bool CanShorten => !SameStart && ClaimInCut is null;

    /// <summary>The later record repeats the earlier one: the same dates and the same amount, units, time and count. That is the sign of a record typed in twice rather than of two supports running side by side.</summary>
    public bool Twin { get; init; }

    /// <summary>The copy that can go when there is only one left: nothing claimed against it, or failing that the earlier entry. Null when both copies carry claims.</summary>
    public int? DuplicateId { get; init; }

    /// <summary>When that copy was entered, so the screen can say which of two twins it offers to delete and why.</summary>
    public DateTime? DuplicateEnteredAt { get; init; }

    /// <summary>Deleting one of a pair is only right when the two do the same. A supplement or a correction overlaps the record it changes on purpose.</summary>
    public bool CanDelete => CanKeep && Twin && DuplicateId is not null;
}

/// <summary>
/// What has to exist at the same time, and therefore could cost money twice.
/// <para>A claim counts as money owed until it is settled. Submitted (2) and freed (9) are both open for payment while a claim is out.</para>
/// </summary>
public static class ServiceOverlapRules
{
    public static string ReasonLabel(ServiceOverlapKeepReason reason) => reason switch
    {
        ServiceOverlapKeepReason.NascIssuedBoth => "The NASC issued both",
        ServiceOverlapKeepReason.DifferentSupports => "Different supports in the same period",
        ServiceOverlapKeepReason.ReplacedAndInvoiced => "Replaced and already invoiced correctly",
        ServiceOverlapKeepReason.RecordedTwice => "Recorded twice",
        _ => reason.ToString(),
    };

    /// <summary>
    /// Denied is not in this set. A denied claim therefore keeps a document able to cost money,
    /// even though it does not block shortening.
    /// </summary>
    public static bool IsSettled(ServiceClaimStatus status) => status is ServiceClaimStatus.Rejected or ServiceClaimStatus.Paid or ServiceClaimStatus.Corrected or ServiceClaimStatus.Split;

    /// <summary>
    /// Every pair of overlapping documents that is not kept on purpose and of which at least one can still cost money.
    /// </summary>
    public static IReadOnlyList<OverlapPair> Open(IEnumerable<OverlapDocument> documents, IEnumerable<(int Earlier, int Later)> kept, DateTime today)
    {
        // A set makes each lookup constant time. The same pair listed twice counts once.
        var keep = kept.ToHashSet();
        // A document without a valid start and end is not on the timeline at all.
        var docs = documents
            .Where(d => d.StartDate.Year > 1900 && d.EndDate.Year > 1900 && d.EndDate.Date >= d.StartDate.Date)
            .OrderBy(d => d.StartDate.Date).ThenBy(d => d.Id)
            .ToList();
        var pairs = new List<OverlapPair>();
        for (var i = 0; i < docs.Count; i++)
        {
            // Every later document is compared with every earlier one. The start order makes i the
            // earlier and j the later, with ties broken by id.
            for (var j = i + 1; j < docs.Count; j++)
            {
                var earlier = docs[i];
                var later = docs[j];
                // Compared on the date, so a later start past earlier.EndDate is nothing to do with its time of day.
                if (later.StartDate.Date > earlier.EndDate.Date) continue;
                // Kept pairs match only in (earlier, later) order after sorting by start and then
                // id. A pair stored the other way round is not recognised.
                if (keep.Contains((earlier.Id, later.Id))) continue;
                // A pair is dropped only when neither document has days still to come and neither
                // has an unsettled claim.
                if (!CanStillCostMoney(earlier, today) && !CanStillCostMoney(later, today)) continue;
                pairs.Add(Pair(earlier, later));
            }
        }
        return pairs;
    }

    public static OverlapPair? Find(IEnumerable<OverlapDocument> documents, int earlierId, int laterId, IEnumerable<(int Earlier, int Later)> kept, DateTime today)
        => Open(documents, kept, today).FirstOrDefault(p => p.EarlierId == earlierId && p.LaterId == laterId);

    /// <summary>The days, not the clock time: an end stamped T23:59 still ends on that day, and a move that only changes the time must not stop the document counting.</summary>
    public static bool CanStillCostMoney(OverlapDocument document, DateTime today) =>
        document.EndDate.Date >= today.Date
        || document.Claims.Any(c => !IsSettled(c.Status));

    private static OverlapPair Pair(OverlapDocument earlier, OverlapDocument later)
    {
        // The start of the shared part is the later start. Sorting by start guarantees this is
        // never before the earlier start.
        var sharedEnd = earlier.EndDate.Date < later.EndDate.Date ? earlier.EndDate.Date : later.EndDate.Date;   // the shorter one's own end
        // Shortening makes the earlier document end the day before the later one starts. A later
        // start of 10 March gives an end of 9 March.
        var shortenEnd = later.StartDate.Date.AddDays(-1);
        // This is the first claim of the earlier document that starts between the day before the
        // later start and the earlier end. Any such claim blocks shortening. Denied claims do not
        // block it. Min gives null when there are none.
        var claimInCut = earlier.Claims
            .Where(c => c.Status != ServiceClaimStatus.Denied)
            .Where(c => c.ServiceStart.Date > shortenEnd && c.ServiceStart.Date <= earlier.EndDate.Date)
            .Select(c => (DateTime?)c.ServiceStart.Date)
            .Min();
        var twin = IsTwin(earlier, later);
        var duplicate = twin ? DuplicateOf(earlier, later) : null;
        // CanKeep is false only when both documents were created in next.
        return new OverlapPair(earlier.Id, later.Id, later.StartDate.Date, sharedEnd, !earlier.CreatedInNext || !later.CreatedInNext, shortenEnd, claimInCut)
        {
            EarlierStart = earlier.StartDate.Date,
            Twin = twin,
            DuplicateId = duplicate?.Id,
            DuplicateEnteredAt = duplicate?.EnteredAt,
        };
    }

    /// <summary>The same dates and the same amount, units, time and count: one record typed twice rather than two records typed in good faith.</summary>
    public static bool IsTwin(OverlapDocument a, OverlapDocument b)
    {
        if (a.StartDate.Date != b.StartDate.Date || a.EndDate.Date != b.EndDate.Date) return false;
        var ma = a.Measure;
        var mb = b.Measure;
        return ma.Amount == mb.Amount && ma.Units == mb.Units && ma.Time == mb.Time && ma.Count == mb.Count;
    }

    /// <summary>The copy to delete when there is only one left to keep.
    /// <para>Preference: a copy no claim has been made against. When neither has claims, the one entered first, and on equal entry times the lower id. Null when both copies carry claims: neither then stands out, and the screen says so rather than picking one.</para></summary>
    public static OverlapDocument? DuplicateOf(OverlapDocument a, OverlapDocument b)
    {
        if (a.Claims.Count == 0 && b.Claims.Count != 0) return a;
        if (b.Claims.Count == 0 && a.Claims.Count != 0) return b;
        // Both copies carry claims, so there is no copy to offer.
        if (a.Claims.Count != 0) return null;
        // Neither copy has claims here. The earlier entry is the one offered for deletion. Equal
        // entry times fall back to the lower id, so the choice stays the same between runs.
        return a.EnteredAt < b.EnteredAt || (a.EnteredAt == b.EnteredAt && a.Id < b.Id) ? a : b;
    }
}
