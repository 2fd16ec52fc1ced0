namespace Raldalio.Client.Appointments;

using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

// The flags and far-off markers a visit's attendance adds up to, worked out once.
public static partial class AttendanceVerdicts
{
    // What a worker answered for itself is what they did, so it is read first and the roster only
    // speaks where they did not.
    //
    // A stop at the allowed distance is kept off the far-off list: only what lies past it, for a
    // clock-in or clock-out that was actually made, is flagged.
    public static Verdict Of(ApptAttendanceDto? a, DateTime start, DateTime end)
    {
        // No attendance gives the default verdict: nothing late, early or far, and no distance to
        // say.
        if (a == null) { return default; }
        if (Sent(a))
        {
            // The far flags and the distance only count where the GPS is shown, so a hidden
            // position never flags a visit as far off.
            return new(a.InLate, a.OutEarly, a.GpsShown && a.InFar, a.GpsShown && a.OutFar,
                a.GpsShown ? a.FarMetres : null);
        }
        var t = RosterSettings.Defaults;
        // The minutes are strict: a clock-in exactly at the review limit is not late.
        var late = a.InAt is { } i && (i - start).TotalMinutes > t.ReviewLateInMinutes;
        var early = a.OutAt is { } o && (end - o).TotalMinutes > t.ReviewEarlyOutMinutes;
        // Without a clock-in or clock-out there is no stop to measure, so a distance alone never
        // marks it far.
        return new(late, early, a.InAt != null && a.InMetres > t.ReviewFarMetres,
            a.OutAt != null && a.OutMetres > t.ReviewFarMetres, t.ReviewFarMetres);
    }

    // Whether the server sent its own verdicts: it names the allowed distance, or flags something.
    static bool Sent(ApptAttendanceDto a) =>
        a.FarMetres is not null || a.InLate || a.OutEarly || a.InFar || a.OutFar;

    // ' · over 250 m', or nothing where there is no distance to say.
    public static string OverWords(int? farMetres) => farMetres is { } m ? $" · over {m} m" : "";

    public readonly record struct Verdict(bool InLate, bool OutEarly, bool InFar, bool OutFar, int? FarMetres);
}
