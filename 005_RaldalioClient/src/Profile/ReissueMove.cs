using System.Globalization;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Import;
using Raldalio.Core.Funding;

namespace Raldalio.Client.Profile;

// Moving claims that no longer fall inside the service authorisation's timeframe.
//
// This deliberately reuses the overspend path (OverspendList and AllocationReduction)
// rather than writing a second reissue path, because the two situations are the same
// problem: claims end up outside the timeframe and have to go somewhere. Overspend moves
// them to the service authorisation that starts when the overspent one ends; a reissue
// moves them to the service authorisation the client has now been given, which is simply
// the one already on the page, running on from there.
//
// The difference that matters: there, a follow-on may already exist and can be
// chosen; here the follow-on will be created in this same save, so the date it
// will occupy is worked out from the page rather than looked up.
public static class ReissueMove
{
    /// <summary>
    /// Invariant culture so dates and money read the same on every machine, whatever the user's
    /// regional settings.
    /// </summary>
    private static readonly CultureInfo En = CultureInfo.InvariantCulture;

    /// <summary>
    /// The service authorisation on the page that claims which no longer fit need to
    /// move to.
    ///
    /// This is not computed: it is the service authorisation the client has now been
    /// given, which is the row being reissued. Claims left dated after the end
    /// of that service authorisation move there.
    /// </summary>
    public static PageService FollowOn(
        System.Collections.Generic.IEnumerable<PageService> services,
        int lineId,
        System.DateTime newEnd,
        int exceptIndex) =>
        System.Linq.Enumerable.FirstOrDefault<PageService>(services,
            service => service.Index != exceptIndex && service.ExistingLine?.Id == lineId && service.End is System.DateTime end && end.Date == newEnd.Date);

    /// <summary>Works out whether the claims left outside the new service authorisation can be offered a home.</summary>
    public static OverspendClaims Question(
        ServiceDocumentClaimsDto document,
        decimal newAllocation,
        System.DateTime newEnd,
        System.DateTime followOnStart,
        System.DateTime followOnEnd,
        decimal followOnAllocation,
        string firstName,
        out bool canMove)
    {
        // Everything that would be re-dated is already on this file, so it is known
        // without asking. Claims already moved by an earlier save are not listed
        // again: their recording took, and re-saving would double the adjustment.
        System.Collections.Generic.IReadOnlyList<ServiceClaimListDto> counted = OverspendList.Counted(document);

        // Claims whose start is after the new end no longer fit the shortened authorisation; they
        // are ordered by start so the preview grid shows the earliest first.
        System.Collections.Generic.List<ServiceClaimListDto> orphaned =
            System.Linq.Enumerable.ToList<ServiceClaimListDto>(System.Linq.Enumerable.OrderBy<ServiceClaimListDto, System.DateTime>(
                System.Linq.Enumerable.Where<ServiceClaimListDto>(counted, (Raldalio.Application.DTOs.Services.ServiceClaimListDto c) => Start(c) > newEnd.Date), Start));

        // The complement of the orphaned set: a claim starting exactly on the new end stays, so
        // every counted claim lands in exactly one of the two lists.
        System.Collections.Generic.List<ServiceClaimListDto> stays =
            System.Linq.Enumerable.ToList<ServiceClaimListDto>(System.Linq.Enumerable.Where<ServiceClaimListDto>(counted, (Raldalio.Application.DTOs.Services.ServiceClaimListDto c) => Start(c) <= newEnd.Date));

        // The total that has to fit the follow-on; zero when nothing is orphaned, and then the
        // check below is asked about an empty list.
        decimal total = System.Linq.Enumerable.Sum(orphaned, (ServiceClaimListDto c) => c.AmountExcludingGst);

        // The same allocation test overspend uses, so what is offered here is exactly
        // what the refused-claims path would have said.
        AllocationReductionResult fit = AllocationReduction.Check(
            followOnAllocation,
            document.Pots.AdminPercentage,
            followOnEnd,
            System.Linq.Enumerable.ToList<ReductionClaim>(System.Linq.Enumerable.Select<ServiceClaimListDto, ReductionClaim>(orphaned, (Raldalio.Application.DTOs.Services.ServiceClaimListDto c) => new ReductionClaim(c.Id, Start(c), c.AmountExcludingGst, c.IsAdministrationFee, c.Reference))));

        // Any outcome other than Fits blocks the move, so the notice below becomes a refusal
        // rather than a question.
        canMove = (fit.Outcome == ReductionOutcome.Fits);

        // Only the first five rows are built; a claim without a reference is shown by its id, e.g.
        // "#42".
        System.Collections.Generic.List<OverspendClaimRow> rows =
            System.Linq.Enumerable.ToList<OverspendClaimRow>(System.Linq.Enumerable.Select<ServiceClaimListDto, OverspendClaimRow>(
                System.Linq.Enumerable.Take(orphaned, 5),
                (Raldalio.Application.DTOs.Services.ServiceClaimListDto c) => new OverspendClaimRow(c.Id, string.IsNullOrWhiteSpace(c.Reference) ? ("#" + c.Id) : c.Reference.Trim(), OverspendList.Dates(c.ClaimStartDate, c.ClaimEndDate), Money(c.AmountExcludingGst, cents: true), c.StatusDisplay)));

        // The grid is a preview of what the decision covers, not a picker: the count
        // the notice names is what moves, and this lets the notice say which ones.
        string more = orphaned.Count > 5 ? $"{5} of {orphaned.Count:N0} shown · the rest are on the Funding tab · " : "";
        // Singular only for exactly one; zero reads "0 claims".
        string noun = $"{orphaned.Count:N0} {(orphaned.Count == 1 ? "claim" : "claims")}";

        // When the follow-on cannot absorb the claims, nothing is offered and the notice explains
        // why, with the totals side by side.
        if (!canMove)
        {
            string title = "This re-issue cannot be added";
            // Grammar follows the count: "this claim" for one, "these claims" otherwise.
            string because = $"The service authorisation from {Short(followOnStart)} cannot hold " + (orphaned.Count == 1 ? "this claim" : "these claims") + " either";
            // Marked not actionable and toned "bad" so the page has no confirm step to offer for a
            // move that cannot happen.
            return new OverspendClaims(title, because,
                $"They come to {Money(total, cents: true)} against its {Money(followOnAllocation, cents: false)}. Nothing has been changed. " +
                "Remove claims first, or refer it to an administrator.",
                "Claims dated after " + Short(newEnd),
                Money(total, cents: true),
                rows,
                more + "Nothing is loaded from this page",
                Administrator: false) { Tone = "bad" };
        }

        // From here the move fits, so the user is asked to supersede the authorisation in force.
        string question = "Supersede the service authorisation in force?";
        string statement = $"{noun} {(orphaned.Count == 1 ? "moves" : "move")} to the service authorisation from {Short(followOnStart)}";
        // What remains on the shortened authorisation, compared in the detail line with its new
        // allocation.
        decimal leftOver = System.Linq.Enumerable.Sum(stays, (ServiceClaimListDto c) => c.AmountExcludingGst);

        // Money without cents rounds nothing: a figure with cents still prints them, e.g. 1250
        // shows "$1,250" and 1250.5 shows "$1,250.50".
        string detail = $"They are dated after the new end. The shortened one keeps {Money(leftOver)} of claims " +
                        $"against {Money(newAllocation, cents: false)}; the new one takes {Money(total)} against {Money(followOnAllocation, cents: false)}.";

        // This is always one of two literals, so the null branch below never runs.
        string msg = orphaned.Count == 1 ? "Claim that moves" : "Claims that move";
        if (msg == null)
        {
            msg = "";
        }
        // A blank first name falls back to "the client" so the history line always reads as a
        // sentence.
        return new OverspendClaims(question, statement, detail, msg, Money(total, cents: true), rows,
            more + "Recorded on " + (string.IsNullOrWhiteSpace(firstName) ? "the client" : firstName.Trim()) + "'s history, with the change on each claim",
            Administrator: false)
        {
            // The confirm wording repeats the count, so the button names exactly what moves.
            Tone = "info",
            Confirm = "Supersede and move " + noun
        };
    }

    /// <summary>When the claim falls, in the order the person thinks of "start".</summary>
    private static System.DateTime Start(ServiceClaimListDto c) => (c.ClaimStartDate.Year <= 1900 ? c.Date.Date : c.ClaimStartDate.Date);

    // ---- display ------------------------------------------------------------

    private static string Short(System.DateTime date) => date.ToString("d MMM yy", En);

    /// <summary>
    /// Whole amounts drop cents unless cents are asked for, e.g. 300 gives "$300" by default and
    /// "$300.00" with cents.
    /// </summary>
    private static string Money(decimal dollars, bool cents = false) =>
        dollars.ToString((cents || dollars != System.Math.Truncate(dollars)) ? "$#,##0.00" : "$#,##0", (System.IFormatProvider)En);
}
