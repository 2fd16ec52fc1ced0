using System.Globalization;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Funding.Invoicing;

/// <summary>
/// What a rejection means to an invoice, and what to do about it.
///
/// A few codes point to a route of their own. The rest are left to the
/// invoice to decide, and shown to it as they arrived.
/// </summary>
public static class FunderRejectionRules
{
    /// <summary>
    /// The route a code points the way to, where one does. The invoice
    /// keeps the rejection either way.
    /// </summary>
    public static RejectionRoute? Suggest(string? code) => code?.Trim().ToUpperInvariant() switch
    {
        "#NOELG" => RejectionRoute.NotRecoverable,

        "#CDEAD" => RejectionRoute.CorrectDates,

        _ => null
    };

    /// <summary>What a route is called, in the invoice's queue.</summary>
    public static string State(RejectionRoute? route) => route switch
    {
        RejectionRoute.AwaitNasc    => "Waiting for the NASC",
        RejectionRoute.CorrectDates => "Dates to correct",
        RejectionRoute.NotRecoverable => "Not recoverable",
        _                            => "To decide"
    };

    /// <summary>What choosing a route is called, in the menu on the line.</summary>
    public static string Choice(RejectionRoute route) => route switch
    {
        RejectionRoute.AwaitNasc    => "Re-invoice after the NASC fixes it",
        RejectionRoute.CorrectDates => "Re-invoice with corrected dates",
        _                           => "Not recoverable on this service authorisation"
    };

    /// <summary>
    /// Why dates cannot be fitted into an authorisation, or null when they can.
    ///
    /// Dates move inside the authorisation only, and the end may not come
    /// before the start.
    /// </summary>
    public static string? DatesRefusal(DateTime start, DateTime end, DateTime authorisationStart, DateTime authorisationEnd)
    {
        // Only the dates are compared, and times are ignored. A start and end on the same day are
        // allowed.
        if (end.Date < start.Date)
            return "The end date is before the start date.";
        // Both authorisation bounds are inclusive.
        if (start.Date < authorisationStart.Date || end.Date > authorisationEnd.Date)
            return
                $"Those dates fall outside the service authorisation, which runs {Day(authorisationStart)} to {Day(authorisationEnd)}. " +
                "If the service authorisation's own dates are wrong, correct them first.";
        return null;
    }

    /// <summary>
    /// Why an amount cannot be put against a claimed amount, or null when it can.
    ///
    /// An amount moves in quarter-hour steps of the rate, and no further than
    /// the service authorisation has left to spend. An amount that differs
    /// from the original needs a reason.
    /// </summary>
    public static string? AmountRefusal(decimal amount, decimal rate, decimal? room, string? reason, decimal? original = null)
    {
        // The rate is checked first because the step below divides it.
        if (rate <= 0) return "The line has no rate, so its amount cannot be changed.";
        if (amount <= 0) return "The amount must be more than $0.00.";

        // A rate of 60 gives a step of 15. An amount of 52.50 is 3.5 steps, so it is refused with
        // 45.00 and 60.00 as the nearest.
        decimal step = rate / 4;
        decimal multiples = amount / step;
        if (multiples != Math.Truncate(multiples))
        {
            var below = Math.Floor(multiples) * step;
            return $"It moves in {Money(step)} steps. The nearest are {Money(below)} and {Money(below + step)}.";
        }

        // A null room means no bound is known, and the amount is not limited.
        if (room is { } most && amount > most)
        {
            // With room 100 and rate 60, 100 / 60 * 4 = 6.67 floors to 6, and 6 / 4 * 60 = 90.00.
            var allowed = MostAllowed(rate, most);
            // Allowed is 0 when the room is zero or less, or smaller than one step.
            return allowed is > 0
                ? "At most " + Money(allowed.Value) + " can go back without passing the service authorisation's funding."
                : "Nothing is left of the service authorisation's funding, so the line would be rejected again. Mark it not recoverable instead.";
        }

        // A changed amount needs a reason.
        if (amount != original)
        {
            // With no original given, any amount counts as changed, so a reason is always
            // required.
            if (string.IsNullOrWhiteSpace(reason) || reason!.Trim().Length < AmountReasonMinimum)
                return $"Say why it is changed, in at least {AmountReasonMinimum} characters. It stays on the line.";
        }

        return null;
    }

    /// <summary>
    /// The largest amount a line could take without the service authorisation
    /// being exceeded, or `null` where no bound is known.
    /// </summary>
    public static decimal? MostAllowed(decimal rate, decimal? room) =>
        room is { } available && rate > 0
            ? (available <= 0 ? 0m : Math.Floor(available / rate * 4) / 4 * rate)
            : null;

    /// <summary>The fewest characters a reason for a changed amount may have.</summary>
    public const int AmountReasonMinimum = 12;

    private static string Money(decimal amount) => "$" + amount.ToString("N2", CultureInfo.InvariantCulture);

    /// <summary>
    /// The first whole week an authorisation covers, Monday to Sunday.
    ///
    /// Falls back to the authorisation's own dates where it does not reach
    /// a week, so there is always something to offer.
    /// </summary>
    public static (DateTime Start, DateTime End) FirstWholeWeek(DateTime authorisationStart, DateTime authorisationEnd)
    {
        // Monday of the start's own week. When that falls before the start, the next Monday is
        // used, so a Wednesday start moves to the following Monday.
        var monday = QuavavanInvoiceCalculator.Monday(authorisationStart);
        if (monday < authorisationStart.Date) monday = monday.AddDays(7);
        var sunday = monday.AddDays(6);

        // When no Monday-to-Sunday week fits inside the authorisation, the whole authorisation is
        // offered instead.
        return sunday <= authorisationEnd.Date
            ? (monday, sunday)
            : (authorisationStart.Date, authorisationEnd.Date);
    }

    private static string Day(DateTime date) => date.ToString("d MMM yyyy", CultureInfo.InvariantCulture);
}
