using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// Applies one roster move through the appointment draft API. It fetches the live
/// booking, changes only the visit's times, refits the split, and saves only
/// when the server check passes.
/// </summary>
public static class RosterMoveSave
{
    /// <summary>
    /// Outcome of one move: whether it saved, which visit key to open on success,
    /// and a tail for the confirmation when warnings appeared on review.
    /// </summary>
    public sealed record Done(bool Saved, string Key, string Warned = "");

    /// <summary>
    /// Returns null, not a Done, whenever current() turns false after an await. Callers must treat
    /// null as a stale result to drop.
    /// </summary>
    public static async Task<Done> RunAsync(
        IRaldalioApiClient api, RosterMoveRequest m, int stepMinutes, int leastMinutes, Func<bool> current)
    {
        ApptBookDraftDto draft = await api.GetAppointmentDraftAsync(m.Key, false);
        if (!current())
        {
            return null;
        }
        ApptBookRequest booking = draft.Booking;
        // Overrides must be non-null before Move and Refit work on the booking.
        booking.Overrides ??= [];
        DrawerBooking.Move(booking, m.Start, m.End);
        // Refit runs after Move so the split matches the new start and end.
        DrawerSplit.Refit(booking, stepMinutes, leastMinutes);
        ApptBookCheckDto check = await api.CheckAppointmentBookingAsync(
            new ApptBookCheckRequest { Booking = DrawerBooking.Clone(booking) });
        if (!current())
        {
            return null;
        }
        // Warnings do not block the save. Only a problem, CanSave false or any issue stops it.
        if (check is { Problem: null, CanSave: true, Issues: 0 })
        {
            ApptBookResultDto saved = await api.BookAppointmentAsync(booking);
            if (!current())
            {
                return null;
            }
            if (saved.Problem is null)
            {
                // Open what was just moved, not whatever happens to share a date.
                return new Done(true, RosterSlides.SavedKeys(saved).FirstOrDefault() ?? m.Key, Warned(check));
            }
        }
        // Both a failed check and a save problem land here, with the requested key.
        return new Done(false, m.Key);
    }

    /// <summary>The warnings as a confirmation tail, or empty when there are none.</summary>
    public static string Warned(ApptBookCheckDto check)
    {
        // For example, three warnings give " · 3 warnings, the first: " followed by the first
        // text.
        var warns = check.Checks.Where(c => c.Level == ApptCheckLevel.Warning).ToList();
        return warns.Count == 0
            ? ""
            : " · " + warns.Count
                + (warns.Count == 1 ? " warning: " : " warnings, the first: ") + warns[0].Text;
    }
}
