using Raldalio.Core.Agreements;

namespace Raldalio.Core.Plan;

/// <summary>
/// The four coloured lights on the My Plan assessment card: the assessment
/// itself, the service authorisation, the agreement, and the yearly review.
/// </summary>
/// <remarks>
/// <para>
/// Each light is one cell: its colour, a sentence someone else takes in at a
/// glance, and a short caption that fits the card. The card and the marquee
/// both read from here, so a light never means one thing in one place and
/// something else in another.
/// </para>
/// <para>
/// The figures in them are whole days rather than months and days: these
/// are the numbers somebody reads out on a call, where months and days is
/// guesswork.
/// </para>
/// <para>
/// The yearly review is reported separately in <see cref="YearlyReview"/>,
/// with its own light.
/// </para>
/// </remarks>
public static class PlanChainRules
{
    /// <summary>How many days ahead counts as "soon" on the authorisation light.</summary>
    public const int SoonDays = 30;

    /// <summary>What the agreement light says when an agreement is still to be made.</summary>
    public const string NotGenerated = "Not generated";

    /// <summary>How many days before its due date the yearly-review light turns amber.</summary>
    public const int YearlyReviewWindowDays = 14;

    /// <summary>
    /// Only exactly 1 takes the singular, so 0 reads "0 days". Callers pass a magnitude, negating
    /// past dates first.
    /// </summary>
    public static string Days(int n) => n == 1 ? "1 day" : $"{n} days";

    /// <summary>
    /// The assessment light: is the latest assessment on time, and if not, how
    /// far off.
    /// </summary>
    /// <remarks>
    /// Nothing assessed reads as clear: there is nothing outstanding to
    /// surface, and the predicate and the display say the same thing.
    /// </remarks>
    public static ChainCell Assessment(ChainFacts c, DateTime today)
    {
        // Only Due and Overdue raise this light; every other clock, Current included, is green.
        return c.Clock switch
        {
            AssessmentClock.Due => Due(c.DeadlineOn, today),
            AssessmentClock.Overdue => new(ChainState.Late,
                "Overdue " + Days(c.DaysPastDeadline),
                $"Overdue {c.DaysPastDeadline}d"),
            _ => new(ChainState.Ok, "Current", "Current"),
        };
    }

    private static ChainCell Due(DateTime? deadline, DateTime today)
    {
        // A Due clock with a deadline already passed is clamped to 0 and reads "Due today", never
        // a negative count. A missing deadline reads the same. Example: deadline 3 Jan, today 5
        // Jan gives -2, shown as 0.
        var due = deadline is { } d ? Math.Max(0, (d.Date - today.Date).Days) : 0;
        return due == 0
            ? new(ChainState.Soon, "Due today", "Due today")
            : new(ChainState.Soon, "Due in " + Days(due), $"Due in {due}d");
    }

    /// <summary>Days until the authorisation ends; negative once it has lapsed.</summary>
    public static int? AuthorisationDays(ChainFacts c, DateTime today)
        => (c.AuthorisationEnds?.Date - today.Date)?.Days;

    /// <summary>
    /// The authorisation light: whether funding holds through the next service
    /// date.
    /// </summary>
    /// <remarks>
    /// A signed next agreement makes the light green in both the amber and the
    /// red cases.
    /// </remarks>
    public static ChainCell Authorisation(ChainFacts c, DateTime today)
    {
        // With no end date AuthorisationDays is null, and the light stays green rather than
        // guessing a lapse.
        if (AuthorisationDays(c, today) is not { } days)
        {
            return new(ChainState.Ok, "No end date", "No end date");
        }

        // Negating turns the lapse into a positive figure: ended 3 days ago gives -3, shown as
        // "Expired 3 days ago".
        if (days < 0)
        {
            return new(c.NextAgreementSigned ? ChainState.Ok : ChainState.Late,
                "Expired " + Days(-days) + " ago",
                $"Expired {-days}d");
        }

        // The window is inclusive: 30 days out is amber, 31 is green, and 0 reads "Expires in 0
        // days".
        if (days <= SoonDays)
        {
            return new(c.NextAgreementSigned ? ChainState.Ok : ChainState.Soon,
                "Expires in " + Days(days),
                $"Expires in {days}d");
        }

        return new(ChainState.Ok, "Current", "Current");
    }

    /// <summary>
    /// The agreement light: what is needed, and what it is taking to get
    /// there.
    /// </summary>
    public static ChainCell Agreement(ChainFacts c, DateTime today)
    {
        // A signed next agreement outranks any chase step still recorded.
        if (c.NextAgreementSigned)
        {
            return new(ChainState.Ok, "Signed", "Signed");
        }

        if (c.AgreementStep is { } chase)
        {
            var label = AgreementChaseRules.Label(chase);
            // A step that stands with the authorisation already gone is
            // outstanding; one that stands with time still in hand is being
            // chased before it costs a client's funding.
            var state = AuthorisationDays(c, today) is { } days && days < 0
                ? ChainState.Late
                : ChainState.Soon;
            // When no day count can be taken from AgreementSince, the label stands alone without a
            // figure.
            return AgreementChaseRules.Days(c.AgreementSince, today) is { } n
                ? new(state, label + " · " + Days(n), $"{label} {n}d")
                : new(state, label, label);
        }

        // An agreement is owed again. No red, since the funding is unaffected.
        if (c.AgreementOwed)
        {
            // Owed is checked after a standing step, so an active chase keeps its amber or red.
            return new(ChainState.Ok, NotGenerated, NotGenerated);
        }

        // An assessment that is due or overdue keeps the line asking for an
        // agreement; a current one reads as current.
        return c.Clock != AssessmentClock.None
            ? new(ChainState.Ok, NotGenerated, NotGenerated)
            : new(ChainState.Ok, "Current", "Current");
    }

    /// <summary>
    /// The date the yearly review is administratively due: the stored date for
    /// a line in service, otherwise 12 months from the signed date.
    /// </summary>
    public static DateTime YearlyReviewDate(
        DateTime signed, DateTime? stored, bool lineInService = true)
        => lineInService && stored is { } d && d.Year > 1900
            ? d.Date
            : signed.Date.AddMonths(12);

    /// <summary>
    /// The yearly-review light: whether the <i>next</i> appointment is
    /// administratively due, and how far away that is.
    /// </summary>
    /// <remarks>
    /// This is the appointment's own yearly date
    /// (<c>assist_appointment_yearly</c>). It is deliberately on a different
    /// clock from the ISP agreement, and the two are allowed to disagree.
    /// Without a date the light reads as clear.
    /// </remarks>
    public static ChainCell YearlyReview(ChainFacts c, DateTime today)
    {
        // With no next review date the light is green and reads "None signed".
        if (c.YearlyReviewOn is not { } due)
        {
            return new(ChainState.Ok, "None signed", "None signed");
        }

        // A negative value is late, 0 is due today, 1 to 14 is amber and 15 or more is green.
        var n = (due.Date - today.Date).Days;
        return n switch
        {
            < 0 => new(ChainState.Late, "Overdue " + Days(-n), $"Overdue {-n}d"),
            0 => new(ChainState.Soon, "Due today", "Due today"),
            <= YearlyReviewWindowDays => new(ChainState.Soon, "Due in " + Days(n), $"Due in {n}d"),
            _ => new(ChainState.Ok, "Current", "Current"),
        };
    }

    /// <summary>Whether the assessment card has anything worth saying.</summary>
    public static bool Outstanding(ChainFacts c, DateTime today)
        => Assessment(c, today).State > ChainState.Ok
           || Authorisation(c, today).State > ChainState.Ok
           || Agreement(c, today).State > ChainState.Ok
           || YearlyReview(c, today).State > ChainState.Ok;

    /// <summary>
    /// The one line the marquee leads with on this client: the light to say
    /// something about, and what it says.
    /// </summary>
    /// <remarks>
    /// The worst state, with the assessment first on ties. Null when all are
    /// clear.
    /// </remarks>
    public static (string Label, ChainCell Cell)? MostUrgent(ChainFacts c, DateTime today)
    {
        var slot = new (string Label, ChainCell Cell)[]
        {
            ("Assessment", Assessment(c, today)),
            ("Service authorisation", Authorisation(c, today)),
            ("Agreement", Agreement(c, today)),
            ("Yearly review", YearlyReview(c, today)),
        };
        // OrderByDescending is stable, so on equal states the array order holds and the assessment
        // wins. With nothing outstanding, FirstOrDefault yields a default tuple whose Cell is
        // null. The pattern turns that into a null result.
        return slot.Where(s => s.Cell.State > ChainState.Ok)
            .OrderByDescending(s => s.Cell.State)
            .FirstOrDefault() is { Cell: not null } result
            ? result
            : null;
    }

    /// <summary>
    /// Sort key for whoever has the least time: most urgent first, then the
    /// soonest due.
    /// </summary>
    public static (int State, int Days) UrgencyKey(ChainFacts c, DateTime today)
    {
        // When every light is clear the state term is 0, whatever the cells say.
        var state = MostUrgent(c, today) is { } urgent ? (int)urgent.Cell.State : 0;

        // The fewest days left on the authorisation or the assessment; an
        // overdue assessment counts by how far past its deadline it is.
        var days = c.Clock != AssessmentClock.Overdue
            ? Math.Min(
                AuthorisationDays(c, today) ?? int.MaxValue,
                c.DeadlineOn is { } d ? (d.Date - today.Date).Days : int.MaxValue)
            : -c.DaysPastDeadline;

        // The yearly-review date is a third dated deadline on the same card,
        // so the card is sorted by it too.
        if (c.YearlyReviewOn is { } review)
        {
            // The review date only lowers the figure. A review 3 days away beats an authorisation
            // 20 days away.
            days = Math.Min(days, (review.Date - today.Date).Days);
        }

        // State is negated so an ascending sort puts the worst first. Days then puts the least
        // time first, overdue ones ahead as negatives. Without any date, days stays int.MaxValue
        // and that client sorts last within its state.
        return (-state, days);
    }
}
