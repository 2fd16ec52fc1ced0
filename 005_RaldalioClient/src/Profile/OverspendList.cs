using System.Globalization;
using Raldalio.Application.DTOs.Services;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace Raldalio.Client.Profile;

/// <summary>
/// <para>The claims that would stop counting against a service authorisation if it is
/// reduced. Kept apart from the component so how much is shown, in what order, and the
/// count that is not shown are decided where they can be tested.</para>
///
/// <para>Claims already credited are left out of what is counted.</para>
/// </summary>
public static class OverspendList
{
    /// <summary>How many claim rows the warning shows, the largest first.</summary>
    public const int ShownCount = 5;

    /// <summary>The service claims this could leave owing - every one but the ones already credited.</summary>
    public static IReadOnlyList<ServiceClaimListDto> Counted(ServiceDocumentClaimsDto document)
        => document.SupportClaims
            .Concat(document.AdministrationClaims)
            .Where(c => c.Status != ServiceClaimStatus.Credited)
            .ToList();

    /// <summary>
    /// <para>What the sheet asks of the claims already on the authorisation. A claim whose
    /// start date is not after 1900 falls back to the date the claim was made.</para>
    /// </summary>
    public static AllocationReductionResult Check(ServiceDocumentClaimsDto document,
        decimal newAllocation, DateTime newEnd)
        => AllocationReduction.Check(
            newAllocation,
            document.Pots.AdminPercentage,
            newEnd,
            Counted(document)
                .Select(c => new ReductionClaim(
                    c.Id,
                    (c.ClaimStartDate.Year > 1900 ? c.ClaimStartDate : c.Date).Date,
                    c.AmountExcludingGst,
                    c.IsAdministrationFee,
                    c.Reference))
                .ToList());

    public static OverspendClaims Build(IReadOnlyList<ServiceClaimListDto> claims,
        decimal newAllocation, bool administrator)
    {
        // This sums every claim passed in, so pass the output of Counted to keep credited claims
        // out. The total can sit at or under the new allocation.
        var total = claims.Sum(c => c.AmountExcludingGst);
        var owing = total - newAllocation;

        // When owing is zero or less, nothing is over in total, yet the check still failed. The
        // other wording covers that case, e.g. 900 claimed against a new 1000.
        var headline = owing > 0
            ? $"{Money(total, true)} is already claimed on it, {Money(owing, true)} more than the new {Money(newAllocation)}"
            : $"{Money(total, true)} is claimed on it, and the new {Money(newAllocation)} leaves too little left to spend in one part of it";

        // Equal amounts are broken by the earlier start date, so the five rows shown are the same
        // on every render.
        var shown = claims
            .OrderByDescending(c => c.AmountExcludingGst)
            .ThenBy(c => c.ClaimStartDate)
            .Take(ShownCount)
            .Select(c => new OverspendClaimRow(
                c.Id,
                string.IsNullOrWhiteSpace(c.Reference) ? $"#{c.Id}" : c.Reference.Trim(),
                Dates(c.ClaimStartDate, c.ClaimEndDate),
                Money(c.AmountExcludingGst, true),
                c.StatusDisplay))
            .ToList();

        var title = administrator
            ? "Reduce it below what is claimed?"
            : "This allocation cannot be reduced yet";

        // The foot appears only when rows are cut. For example, 7 claims gives "5 of 7 shown".
        var foot = claims.Count > ShownCount
            ? $"{ShownCount} of {claims.Count:N0} shown · the rest are on the Funding tab"
            : null;

        return new OverspendClaims(
            title,
            headline,
            administrator
                ? "You can save over it. The claims below stay where they are."
                : "Take claims off it first, or refer it to an administrator. The largest are listed first.",
            "Claims on this service authorisation",
            $"{claims.Count:N0} {(claims.Count == 1 ? "claim" : "claims")} · {Money(total, true)}",
            shown,
            foot,
            administrator);
    }

    /// <summary>
    /// <para>A claim's payment period as Raldalio writes one — "7 – 13 Sep 26" inside a
    /// month, "30 Nov – 6 Dec 26" across one. A claim that ended before it began, or
    /// carries an end date before 1900, shows its start date instead.</para>
    /// </summary>
    public static string Dates(DateTime start, DateTime end)
    {
        // This keeps a backwards or unset end date from producing a range that reads wrongly.
        if (end < start || end.Year < 1900)
            return start.ToString("d MMM yy", En);

        // Across years, both ends carry their own year.
        if (start.Year != end.Year)
            return start.ToString("d MMM yy", En) + " – " + end.ToString("d MMM yy", En);

        // Within a year but across months, only the end carries the year, as in "30 Nov – 6 Dec
        // 26".
        if (start.Month != end.Month)
            return start.ToString("d MMM", En) + " – " + end.ToString("d MMM yy", En);

        // A one-day period shows a single date. Otherwise only the end carries month and year, as
        // in "7 – 13 Sep 26".
        return start.Date == end.Date ? start.ToString("d MMM yy", En) : $"{start.Day} – {end.ToString("d MMM yy", En)}";
    }

    /// <summary>
    /// Whole dollars drop the cents unless cents are asked for. For example, 1000 gives "$1,000",
    /// and 1000.5 gives "$1,000.50" either way.
    /// </summary>
    private static string Money(decimal dollars, bool cents = false)
        => dollars.ToString(cents || dollars != decimal.Truncate(dollars) ? "$#,##0.00" : "$#,##0", En);

    /// <summary>
    /// Invariant culture keeps the "$" and grouping the same whatever the browser's culture is.
    /// </summary>
    private static readonly CultureInfo En = CultureInfo.InvariantCulture;
}

/// <summary>One claim row in the warning — already lined up and worded, so the page says it as it is.</summary>
public sealed record OverspendClaimRow(int Id, string Reference, string Dates, string Amount, string Status);

/// <summary>
/// <para>The boxed warning on the service authorisation sheet.</para>
/// </summary>
public sealed record OverspendClaims(
    string Title,
    string Lead,
    string LeadSub,
    string Head,
    string Total,
    IReadOnlyList<OverspendClaimRow> Shown,
    string? Foot,
    bool Administrator)
{
    /// <summary>
    /// These defaults are worked out from Administrator at construction only. A with-expression
    /// that changes Administrator keeps the old Tone and Confirm unless they are set too.
    /// </summary>
    public string Tone { get; init; } = Administrator ? "warn" : "bad";
    public string? Confirm { get; init; } = Administrator ? "Save over it" : null;
}
