using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>The hours strip of a booking: the bar's widths and its legend.</summary>
public static class HoursGuide
{
    private static readonly Parts None = new(0, 0, 0, 0, null, false);

    /// <param name="Mark">The authorised amount's position on the bar, <c>null</c> when there is none.</param>
    /// <param name="Over">True once the week is past the authorised amount.</param>
    public sealed record Parts(
        double Before, double This, double BeforeOver, double ThisOver, double? Mark, bool Over)
    {
        /// <summary>The part of the hours booked before that falls on closure days, in the same percent as the rest.</summary>
        public double Open { get; init; }
    }

    /// <summary>One legend entry: <paramref name="Kind"/> names the marker, <paramref name="Words"/> its text.</summary>
    public sealed record Key(string Kind, string Words);

    /// <summary>
    /// Splits the week's hours into bar widths, in percent of the larger of the authorised amount and the
    /// booked total. Hours on closure days are taken off the booked-before piece and given as <c>Open</c>.
    /// </summary>
    public static Parts Of(ApptClientHoursDto h)
    {
        // Without a positive authorised amount there is no scale to measure against, so the bar is
        // empty.
        if (h.Authorised is not { } a || a <= 0) { return None; }
        // Book is never below used, so a WithThis under Used counts as no hours for this booking.
        double used = Math.Max(0, h.Used), book = Math.Max(used, h.WithThis), total = Math.Max(a, book), open = h.Open;
        double over = Math.Min(used, a); // hours booked before, clipped to the authorised amount
        // Closure hours are taken off before the clip, so Before and Open together never exceed
        // the authorised amount.
        double openOver = Math.Min(Math.Max(0, used - Math.Max(0, open)), a); // the same without closure hours, same clip
        static double Pct(double part, double whole)
            => whole <= 0 ? 0 : Math.Round(Math.Clamp(part / whole * 100.0, 0, 100), 1);
        // With a=10, used=6, open=2 and withThis=12, total is 12. That gives Before 33.3, Open
        // 16.7, This 33.3, BeforeOver 0, ThisOver 16.7 and Mark 83.3, and the widths sum to 100.
        return new(
            Pct(openOver, total),
            Pct(Math.Max(0, Math.Min(book, a) - over), total),
            Pct(Math.Max(0, used - a), total),
            Pct(Math.Max(0, book - Math.Max(used, a)), total),
            Pct(a, total),
            book > a + 0.001)
        { Open = Pct(over - openOver, total) };
    }

    public static IReadOnlyList<Key> Legend(ApptClientHoursDto h)
    {
        if (h.Authorised is not { } a || a <= 0) { return Array.Empty<Key>(); }
        double used = Math.Max(0, h.Used), book = Math.Max(used, h.WithThis);
        var keys = new List<Key>();
        // With closure hours the staffed and closed parts are listed apart; otherwise the hours booked before as one.
        double open = Math.Min(Math.Max(0, h.Open), used);
        if (open > 0)
        {
            if (used - open > 0) { keys.Add(new("before", "Staffed " + BookingRules.Figure(Math.Round(used - open, 2)) + " h")); }
            keys.Add(new("open", "Open " + BookingRules.Figure(open) + " h"));
        }
        else if (used > 0) { keys.Add(new("before", "Booked before " + BookingRules.Figure(used) + " h")); }
        // This line is always listed, even when it shows 0 h.
        keys.Add(new("this", "This booking " + BookingRules.Figure(Math.Round(book - used, 2)) + " h"));
        keys.Add(new("mark", "Authorised " + BookingRules.Figure(a) + " h"));
        if (book > a + 0.001) { keys.Add(new("over", BookingRules.Figure(Math.Round(book - a, 2)) + " h over")); }
        return keys;
    }
}
