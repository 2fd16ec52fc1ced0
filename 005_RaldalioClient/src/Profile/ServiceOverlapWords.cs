using System.Globalization;
using Raldalio.Application.DTOs.Services;
using Raldalio.Core.Enums;

namespace Raldalio.Client.Profile;

/// <summary>
/// What the services tab and its resolve dialog say about two documents of a line that cover the
/// same days: the flag on the row, the two ways out (shorten the earlier one, or delete a twin),
/// keeping both with a reason, and who may take which.
/// </summary>
public static class ServiceOverlapWords
{
    private static string Date(DateTime d) => d.ToString("d MMM yyyy", CultureInfo.InvariantCulture);
    private static string Days(int n) => n == 1 ? "1 day" : $"{n} days";

    /// <summary>The overlaps by the earlier document of each pair, the row that carries the flag;
    /// the first pair found wins where a document overlaps more than one.</summary>
    public static IReadOnlyDictionary<int, ServiceOverlapDto> ByEarlier(IEnumerable<ServiceOverlapDto> overlaps)
    {
        var flags = new Dictionary<int, ServiceOverlapDto>();
        foreach (var o in overlaps) flags.TryAdd(o.EarlierDocumentId, o);
        return flags;
    }

    /// <summary>The tab's ribbon line, when any overlap is open.</summary>
    public static string HeadLine(int count) => count == 1 ? "1 overlap to resolve" : $"{count} overlaps to resolve";

    /// <summary>The flag on the earlier document's row.</summary>
    public static string Flag(ServiceOverlapDto o) => o.IsTwin ? "Entered twice" : $"Overlaps the next by {Days(o.Days)}";

    /// <summary>The line under a document's period in the dialog: its status, whether it came with
    /// the client's referral, and its claims.</summary>
    public static string DocumentSub(string status, bool fromReferral, int claimCount) =>
        string.Join(" · ", new[]
        {
            status,
            fromReferral ? "from the referral" : null,
            claimCount switch { 0 => null, 1 => "1 claim", _ => $"{claimCount} claims" },
        }.Where(s => !string.IsNullOrWhiteSpace(s)));

    public static string SharedWord(ServiceOverlapDto o) => o.IsTwin ? "The same document" : "Both cover";

    public static string SharedLine(ServiceOverlapDto o) => $"{Date(o.SharedStart)} to {Date(o.SharedEnd)} · {Days(o.Days)}";

    /// <summary>The way out the dialog offers first: a twin's copy is deleted, an overlap is
    /// resolved by cutting the earlier one short.</summary>
    public static ServiceOverlapOutcome FirstOutcome(ServiceOverlapDto o) =>
        o.IsTwin ? ServiceOverlapOutcome.Deleted : ServiceOverlapOutcome.Shortened;

    /// <summary>Whether that way is open: a twin needs its copy named, and the earlier one can be
    /// cut short only when the server says so (never when both start the same day).</summary>
    public static bool CanFirst(ServiceOverlapDto o) =>
        o.IsTwin ? o.DuplicateDocumentId is not null : o.CanShorten && !o.SameStart;

    public static string FirstTitle(ServiceOverlapDto o) =>
        o.IsTwin ? "Delete the copy entered twice" : $"End the earlier one on {Date(o.ShortenEnd)}";

    public static string FirstLine(ServiceOverlapDto o, string laterStatus)
    {
        if (o.IsTwin) return "The first entry stays, and the second goes.";
        if (o.SameStart) return "Both start the same day, so neither can be cut short.";
        if (o.ClaimInCut is { } claim) return $"A claim from {Date(claim)} falls in the days cut off.";
        return $"The later one ({laterStatus.ToLowerInvariant()}) covers the days from then on.";
    }

    /// <summary>The reasons that may keep both: a twin only as recorded twice, an overlap for the
    /// others.</summary>
    public static IReadOnlyList<ServiceOverlapKeepReason> ReasonsFor(ServiceOverlapDto o) => o.IsTwin
        ? [ServiceOverlapKeepReason.RecordedTwice]
        : [ServiceOverlapKeepReason.NascIssuedBoth, ServiceOverlapKeepReason.DifferentSupports, ServiceOverlapKeepReason.ReplacedAndInvoiced];

    public static string ReasonLabel(ServiceOverlapKeepReason r) => Raldalio.Core.Services.ServiceOverlapRules.ReasonLabel(r);

    public static string Footer(string personFirst) => string.IsNullOrWhiteSpace(personFirst)
        ? "The change is kept in the record's history."
        : $"The change is kept in {personFirst}'s record history.";

    /// <summary>Keeping both needs a reason; either other way needs only to be picked.</summary>
    public static bool CanGo(ServiceOverlapOutcome? pick, ServiceOverlapKeepReason? reason) =>
        pick is { } p && (p != ServiceOverlapOutcome.Neither || reason is not null);

    public static string GoLabel(ServiceOverlapOutcome? pick, bool isTwin) => pick switch
    {
        ServiceOverlapOutcome.Neither => "Keep both",
        ServiceOverlapOutcome.Deleted => "Delete the copy",
        ServiceOverlapOutcome.Shortened => "Shorten the earlier one",
        _ => isTwin ? "Resolve the twin" : "Resolve",
    };

    /// <summary>Shortening changes an authorisation; deleting a twin takes managing services.</summary>
    public static bool OffersFirst(ServiceOverlapDto o, bool canAddAuthorisation, bool canManageServices) =>
        o.IsTwin ? canManageServices : canAddAuthorisation;

    public static bool OffersKeep(ServiceOverlapDto o, bool canManageServices) => o.CanKeep && canManageServices;

    /// <summary>Whether the row opens the dialog at all, rather than the document.</summary>
    public static bool OffersAny(ServiceOverlapDto o, bool canAddAuthorisation, bool canManageServices) =>
        OffersFirst(o, canAddAuthorisation, canManageServices) || OffersKeep(o, canManageServices);
}
