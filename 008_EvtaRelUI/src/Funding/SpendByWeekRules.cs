using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Funding;
using Raldalio.Client.Profile;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Funding;

/// <summary>
/// One service agreement, rebuilt from the claims already counted against it
/// and split into its weeks.
/// </summary>
public sealed record SpendTerm(
    DateTime Start,
    DateTime End,
    decimal  Budget,
    int      TermWeeks,
    int      WeeksGone,
    bool     Ended,
    decimal  Share,
    decimal  SpentToDate,
    decimal  NotPaidToDate,
    decimal  AllowedToDate,
    IReadOnlyList<SpendWeek> Weeks)
{
    /// <summary>Spending against allowance. Negative is under, where a surplus is.</summary>
    public decimal Difference => SpentToDate - AllowedToDate;

    /// <summary>What is booked but not yet claimed, across all the term's weeks.</summary>
    public decimal ProjectedToDate => Weeks.Sum(w => w.Projected);

    /// <summary>Spent, and booked but not yet claimed in the weeks gone, against the allowance to date.</summary>
    public decimal DifferenceWithProjected => SpentToDate + Weeks.Where(w => w.Index < WeeksGone).Sum(w => w.Projected) - AllowedToDate;
}

public static class SpendByWeekRules
{
    private static readonly DateTime Floor = new(1900, 1, 1);

    /// <summary>
    /// The term, week by week. A claim stands in the week of its first service
    /// date; one with no dates at all, which some older ones carry, is held to
    /// the week it was raised.
    /// </summary>
    /// <param name="projection">
    /// What is booked but not yet claimed, by week. Null means nothing is coming.
    /// </param>
    public static SpendTerm Build(ServiceDocumentClaimsDto dto, DateTime today, SupportProjectionDto? projection = null)
    {
        var start = dto.StartDate.Date;
        var end = dto.EndDate.Date;
        var n = FundingPace.TermWeeks(start, end);
        var (weeksIn, _, ended) = FundingPace.Weeks(start, end, today);
        // Once the term has ended every week counts as gone, and weeks in never exceeds the term
        // length, so AllowedToDate stays within the budget.
        var gone = ended ? n : Math.Min(weeksIn, n);

        // What the term can be spent on, and its share of a week.
        var spent = dto.Pots.Spendable;
        // The share is the spendable amount over the term's weeks. For example, 5,200 over 52
        // weeks is 100 a week. A term with no weeks would divide by zero here.
        var share = spent / n;

        var byWeek = Enumerable.Range(0, n).Select(_ => new List<ServiceClaimListDto>()).ToArray();

        foreach (var c in ClientFundingRules.Counted(dto).Where(c => c.DrawsDownFunding))
        {
            // A ClaimStartDate at or before 1900-01-01 is taken as having no dates, so the claim
            // falls back to the day it was raised.
            var at = (c.ClaimStartDate > Floor ? c.ClaimStartDate : c.Date).Date;
            // Clamping keeps a claim dated before the start or after the end inside the term: it
            // lands in the first or last week rather than being dropped.
            var i = Math.Clamp(FundingPace.WeekIndex(start, at), 0, n - 1);
            byWeek[i].Add(c);
        }

        var coming = Enumerable.Range(0, n).Select(_ => new List<ProjectedWeekDto>()).ToArray();
        foreach (var w in projection?.Weeks ?? [])
        {
            // A booked week that began before the term is moved to the term's start, so it counts
            // in the first week.
            var weekAt = w.WeekStart.Date < start ? start : w.WeekStart.Date;
            // Booked weeks past the end pile into the last week, the same as claims.
            var i = Math.Clamp(FundingPace.WeekIndex(start, weekAt), 0, n - 1);
            coming[i].Add(w);
        }

        var weeks = byWeek.Select((claims, i) =>
        {
            // Weeks are laid out from the start of the week holding the term's start, so the first
            // and last weeks may reach outside the term; Later and Earlier below trim them to it.
            var from = FundingPace.WeekStart(start).AddDays(i * 7);
            var to = FundingPace.WeekStart(start).AddDays(i * 7 + 6);

            return new SpendWeek(
                i,
                Later(from, start),
                Earlier(to, end),
                claims.Sum(c => c.AmountExcludingGst),
                claims.Where(IsNotPaid).Sum(c => c.AmountExcludingGst),
                i < gone || claims.Count > 0 || coming[i].Count > 0,
                // Ordered by service start, then by id.
                claims.OrderBy(c => c.ClaimStartDate).ThenBy(c => c.Id).ToList(),
                coming[i].Sum(w => w.Amount),
                coming[i]);
        }).ToList();

        // The allowance to date is the share times the weeks gone. For example, 100 a week with 10
        // weeks gone allows 1,000.
        return new SpendTerm(start, end, spent, n, gone, ended, share,
            weeks.Sum(w => w.Spent),
            weeks.Sum(w => w.NotPaid),
            share * gone,
            weeks);
    }

    /// <summary>
    /// The cards of the stats strip: spent to date, allowed to date, spending
    /// against the allowance, and what is not claimed yet when there is any.
    /// </summary>
    public static IReadOnlyList<SpendFigure> Figures(SpendTerm t)
    {
        var diff = t.Difference;

        var left = new List<SpendFigure>
        {
            new("Spent to date", FundingText.Money(t.SpentToDate),
                (t.Ended ? "the whole term" : $"{t.WeeksGone} of {t.TermWeeks} weeks")
                + (t.NotPaidToDate > 0 ? " · " + FundingText.Money(t.NotPaidToDate) + " not paid yet" : "")),
            new(t.Ended ? "Allocation to spend" : "Allowed to date",
                FundingText.Money(t.AllowedToDate),
                FundingText.Money(t.Share) + " a week")
        };

        // A difference under a dollar is reported as being on the allowance.
        left.Add(Math.Abs(diff) < 1
            ? new("Against what is allowed", "On it", "spent exactly the share")
            : new(
                diff > 0 ? "Over" : "Under",
                FundingText.Money(Math.Abs(diff)),
                $"{Percent(Math.Abs(diff), t.AllowedToDate)}% {(diff > 0 ? "more" : "less")} than allowed to date",
                OverAllowance: diff > 0));

        // The not-claimed card is added only when Coming finds booked work.
        return Coming(t) is { } coming ? left.Append(coming).ToList() : left;
    }

    /// <summary>
    /// What the term has booked but not yet claimed, and where spending would
    /// stand against the allowance to date once it is claimed. Null when
    /// nothing is booked.
    /// </summary>
    public static SpendFigure? Coming(SpendTerm t)
    {
        var projected = t.ProjectedToDate;

        if (projected <= 0)
        {
            return null;
        }

        var difference = t.DifferenceWithProjected;

        // Under a dollar counts as on the allowance, as on the cards beside it.
        return new SpendFigure("Not claimed yet", FundingText.Money(projected),
            Math.Abs(difference) < 1
                ? "on what is allowed to date once claimed"
                : FundingText.Money(Math.Abs(difference)) + " " + (difference > 0 ? "over" : "under") + " allowed to date once claimed",
            OverAllowance: difference >= 1);
    }

    /// <summary>
    /// The line a week carries for work it has not claimed yet, or nothing when
    /// the week holds none. Each booked item is listed with its amount and
    /// words; items not from support are marked as waiting for the claim run.
    /// </summary>
    public static string? ComingLine(SpendWeek w)
    {
        // A week with booked items whose amounts sum to zero shows no line at all.
        if (w.Coming is not { Count: > 0 } coming || w.Projected == 0)
        {
            return null;
        }

        var what = coming
            .Where(p => p.Amount != 0 && p.Words.Length > 0)
            .Select(p => p.Source == ProjectedSource.Support
                ? FundingText.Cents(p.Amount) + " for " + p.Words
                : FundingText.Cents(p.Amount) + " for " + p.Words + ", waiting for the claim run");

        return FundingText.Cents(w.Projected) + " not claimed yet: " + string.Join("; ", what)
            + ". It is priced at this client's rates as the claim will be, so it changes if the roster does.";
    }

    /// <summary>The page title's supporting line: whose budget, and which window of it.</summary>
    public static string Scope(string label, SpendTerm t)
    {
        var span = Long(t.Start) + " – " + Long(t.End);
        var where = t.Ended ? "ended" : $"week {t.WeeksGone} of {t.TermWeeks}";
        return (string.IsNullOrWhiteSpace(label) ? "" : label + " · ") + span + " · " + where;
    }

    public static string WeekTitle(SpendWeek w) => $"Week {w.Index + 1} · {Weekday(w.From)} – {Weekday(w.To)}";

    /// <summary>The week's line, said against the share it was set to get through.</summary>
    public static string WeekSub(SpendWeek w, decimal share)
    {
        var against = w.WithProjected - share;
        // Under a dollar either way reads as on the share. This compares the week's spent and
        // booked work together, not what is spent alone.
        var gap = System.Math.Abs(against) < 1
            ? "on the share"
            : FundingText.Cents(System.Math.Abs(against)) + " " + (against > 0 ? "over" : "under");

        return FundingText.Cents(w.Spent) + " spent" + (w.NotPaid > 0 ? " (" + FundingText.Cents(w.NotPaid) + " not paid yet)" : "")
            + (w.Projected > 0 ? " and " + FundingText.Cents(w.Projected) + " not claimed yet" : "")
            + " against a weekly share of " + FundingText.Cents(share) + " · " + gap;
    }

    /// <summary>
    /// The note under the stats strip: where spending stands against the
    /// allowance to date, and what the dashed guide in the stripe stands for.
    /// </summary>
    public static string StripNote(SpendTerm t)
    {
        var diff = t.Difference;

        // There is no on-the-allowance case here; a difference of zero reads as under.
        return $"{FundingText.Money(System.Math.Abs(diff))} {(diff > 0 ? "over" : "under")} allowed to date " +
            $"· dashed line {FundingText.Money(t.Share)} a week";
    }

    /// <summary>The bar's tooltip for a week.</summary>
    public static string BarTitle(SpendWeek w, decimal share)
    {
        // The "more than the weekly share" wording counts booked work as well as claims.
        var plan = w.WithProjected > share ? ", more than the weekly share" : "";
        var coming = w.Projected > 0 ? ", " + FundingText.Money(w.Projected) + " not claimed yet" : "";

        return $"Week {w.Index + 1}: {FundingText.Money(w.Spent)} spent"
            + (w.NotPaid > 0 ? ", " + FundingText.Money(w.NotPaid) + " not paid yet" : "")
            + coming + plan + ". Show its claims.";
    }

    /// <summary>A claim that draws down funding and is neither paid nor acknowledged.</summary>
    public static bool IsNotPaid(ServiceClaimListDto c)
        => c.DrawsDownFunding
           && c.Status is not ServiceClaimStatus.Paid and not ServiceClaimStatus.Acknowledged;

    /// <summary>The claim's payment day, said the way a user reads it.</summary>
    public static string PaidLine(ServiceClaimListDto c) => IsNotPaid(c)
        ? "Not paid yet"
        : (c.DatePaid is { } paid ? "Paid " + NzStamp.ToStamp(paid, "ddd d MMM") : "Paid");

    /// <summary>The claim's service dates: a single day, or a range.</summary>
    public static string ServiceDates(ServiceClaimListDto c)
    {
        // The same 1900 floor as Build, so a claim's dates read the way it was placed into its
        // week.
        var from = c.ClaimStartDate > Floor ? c.ClaimStartDate : c.Date;
        // With no end date the claim is taken as a single day.
        var to = c.ClaimEndDate > Floor ? c.ClaimEndDate : from;

        // An end on or before the start is shown as a single day.
        return to.Date <= from.Date ? Weekday(from) : Weekday(from) + " – " + Weekday(to);
    }

    private static DateTime Later(DateTime a, DateTime b) => a > b ? a : b;

    private static DateTime Earlier(DateTime a, DateTime b) => a < b ? a : b;

    /// <summary>
    /// With no allowance yet, such as before the first week has gone, any difference reads as 100%.
    /// For example, 150 over on 1,000 allowed gives 15%.
    /// </summary>
    private static int Percent(decimal part, decimal of) => of <= 0 ? 100 : (int)System.Math.Round(part / of * 100);

    private static string Long(DateTime d) => d.ToString("d MMM yyyy", NzCulture.Nz);

    private static string Weekday(DateTime d) => d.ToString("ddd d MMM", NzCulture.Nz);
}
